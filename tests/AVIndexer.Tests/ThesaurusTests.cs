/*
 * Drives MainForm.AddThesaurus with a file that is not RDF and with a SKOS file. It reads the
 * form's private solution and thesaurus manager through Field to check what was added.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace AVIndexer.Tests
{
    public class ThesaurusTests : TestHelpers
    {
        /// <summary>
        /// One skos:Concept with an Italian and an English prefLabel, plus an rdf:Description that
        /// is not a concept; since exactly two keywords are expected, the description yields none.
        /// </summary>
        const string Skos = @"<rdf:RDF xmlns:rdf='http://www.w3.org/1999/02/22-rdf-syntax-ns#' xmlns:skos='http://www.w3.org/2004/02/skos/core#'>
  <skos:Concept rdf:about='http://example.org/soggetti/guerra'>
    <skos:prefLabel xml:lang='it'>Guerra</skos:prefLabel>
    <skos:prefLabel xml:lang='en'>War</skos:prefLabel>
  </skos:Concept>
  <rdf:Description rdf:about='http://example.org/altro'/>
</rdf:RDF>";

        /// <summary>
        /// MainForm.AddThesaurus: an XML file that is not RDF is refused with a message and not
        /// added; a SKOS file is added to the project, with its concepts' labels as keywords.
        /// </summary>
        [Fact]
        public void AddThesaurusAddsASkosFileAndRefusesOneThatIsNotRdf()
        {
            string folder = TempFolder();
            string notRdf = Path.Combine(folder, "soluzione.xml");
            File.WriteAllText(notRdf, "<Solution Name='x' Version='1.0.0'/>");
            string skos = Path.Combine(folder, "soggetti.rdf");
            File.WriteAllText(skos, Skos);
            using (MainForm form = new MainForm())
            {
                // The project must belong to the form's own solution, read from its private field.
                Solution solution = (Solution)Field(form, "_solution");
                Project project = new Project(solution);
                solution.AddProject(project);

                // The refusal shows exactly one message box, which AnswerMessageBoxes closes with
                // OK so the call can return.
                Assert.Equal(1, AnswerMessageBoxes(DialogResult.OK, () => form.AddThesaurus(project, notRdf)));
                Assert.Empty(project.ThesaurusList);

                form.AddThesaurus(project, skos);
                Uri uri = project.ThesaurusList.Single().Uri;
                // The thesaurus is recorded under the file URI of its path.
                Assert.Equal(new Uri(skos), uri);
                AVKeyword[] keywords = ((ThesaurusManager)Field(form, "_thesaurusManager")).Get(uri).GetKeywordList().ToArray();
                // There is one keyword per label, in document order, each carrying its xml:lang.
                Assert.Equal(new[] { "Guerra/it", "War/en" }, keywords.Select(k => k.Keyword + "/" + k.Language));
                // Both labels take the concept's rdf:about as their Id.
                Assert.All(keywords, k => Assert.Equal("http://example.org/soggetti/guerra", k.Id));
            }
        }
    }
}
