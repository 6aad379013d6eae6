using System;
using System.IO;
using System.Linq;
using AVIndexer.Thesaurus;
using Xunit;

namespace AVIndexer.Tests
{
    public class ThesaurusTests
    {
        const string Skos = @"<rdf:RDF xmlns:rdf='http://www.w3.org/1999/02/22-rdf-syntax-ns#' xmlns:skos='http://www.w3.org/2004/02/skos/core#'>
  <skos:Concept rdf:about='http://example.org/soggetti/guerra'>
    <skos:prefLabel xml:lang='it'>Guerra</skos:prefLabel>
    <skos:prefLabel xml:lang='en'>War</skos:prefLabel>
  </skos:Concept>
  <rdf:Description rdf:about='http://example.org/altro'/>
</rdf:RDF>";

        [Fact]
        public void ManagerLoadsSkosConceptsAsKeywords()
        {
            string fileName = Path.GetTempFileName();
            File.WriteAllText(fileName, Skos);
            ThesaurusManager manager = new ThesaurusManager();

            Uri uri = manager.Load(fileName);

            Assert.Equal(new Uri(fileName), uri);
            AVKeyword[] keywords = manager.Get(uri).GetKeywordList().ToArray();
            Assert.Equal(new[] { "Guerra/it", "War/en" }, keywords.Select(k => k.Keyword + "/" + k.Language));
            Assert.All(keywords, k => Assert.Equal("http://example.org/soggetti/guerra", k.Id));
        }

        [Fact]
        public void FilesThatAreNotRdfAreRefused()
        {
            string xml = Path.GetTempFileName();
            File.WriteAllText(xml, "<Solution Name='x' Version='1.0.0'/>");
            string text = Path.GetTempFileName();
            File.WriteAllText(text, "non è xml");

            Assert.Throws<IOException>(() => SkosThesaurus.Load(xml));
            Assert.ThrowsAny<System.Xml.XmlException>(() => SkosThesaurus.Load(text));
        }
    }
}
