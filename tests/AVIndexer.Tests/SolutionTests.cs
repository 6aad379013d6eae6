/*
 * Checks Solution through its public members. A save and load round trip keeps the names, project
 * type, digital objects and thesauri. Loading a file that is not a solution, or one with another
 * version, throws and leaves the solution as it was. GetChildren exposes a tree of solution,
 * projects, folders and items that follows additions and removals.
 */
using System;
using System.IO;
using System.Linq;
using Aga.Controls.Tree;
using AVIndexer;
using Xunit;

namespace AVIndexer.Tests
{
    public class SolutionTests : TestHelpers
    {
        [Fact]
        public void SaveAndLoadKeepTheProjectsObjectsAndThesauri()
        {
            // The file sits in a folder from TempFolder, which is deleted when the test is
            // disposed.
            string fileName = Path.Combine(TempFolder(), "prova.avs");
            Solution solution = new Solution();
            solution.Name = "Prova";
            Project project = new Project(solution);
            project.Name = "Interviste";
            project.Type = Project.FedoraCommonsDigitalLibrary;
            project.AddDigitalObject(new DigitalObject("http://127.0.0.1:8380/fedora/objects/av:1", "av:1", "Intervista 1"));
            project.AddThesaurus(new DigitalResource("file:///tmp/soggetti.rdf"));
            // ProjectAdded is called here by hand, next to the ProjectList.Add; the third test
            // goes through AddProject instead.
            solution.ProjectAdded(project);
            solution.ProjectList.Add(project);
            solution.Save(fileName);
            // Saving clears the modified flag that the additions above set, as the third test's
            // Modified check shows.
            Assert.False(solution.Modified);

            // A fresh Solution is loaded so that every value checked comes from the file, not from
            // the objects built above.
            Solution loaded = new Solution();
            loaded.Load(fileName);
            Project p = loaded.ProjectList.Single();
            Assert.Equal("Prova", loaded.Name);
            Assert.Equal(new object[] { "Interviste", Project.FedoraCommonsDigitalLibrary }, new object[] { p.Name, p.Type });
            DigitalObject o = p.DigitalObjectList.Single();
            // The Uri keeps the host, port and object id of the address given to the constructor.
            Assert.Equal(new object[] { "av:1", "Intervista 1", "http://127.0.0.1:8380/fedora/objects/av:1" }, new object[] { o.Id, o.Label, o.Uri.AbsoluteUri });
            Assert.Equal("file:///tmp/soggetti.rdf", p.ThesaurusList.Single().Uri.AbsoluteUri);
        }
        [Fact]
        public void LoadRefusesOtherFilesAndVersionsAndKeepsTheSolution()
        {
            Solution solution = new Solution();
            solution.ProjectList.Add(new Project(solution));
            string folder = TempFolder();
            string notASolution = Path.Combine(folder, "progetto.xml");
            // The root element is Project, not Solution, so Load rejects the file as not a
            // solution.
            File.WriteAllText(notASolution, "<Project Name='x'/>");
            string otherVersion = Path.Combine(folder, "vecchia.avs");
            // This root is a Solution, but it is refused because its Version is 0.9.
            File.WriteAllText(otherVersion, "<Solution Name='x' Version='0.9'><ProjectList/></Solution>");

            Assert.Contains("non sembra", Assert.Throws<IOException>(() => solution.Load(notASolution)).Message);
            Assert.Contains("versione", Assert.Throws<IOException>(() => solution.Load(otherVersion)).Message);
            // Both failed loads leave the one project in place.
            Assert.Single(solution.ProjectList);
            // Save without a name does not write to the file that failed to load, which still
            // holds its 0.9 version afterwards.
            solution.Save();
            Assert.Contains("0.9", File.ReadAllText(otherVersion));
        }

        [Fact]
        public void TreeShowsSolutionProjectsAndTheirFolders()
        {
            Solution solution = new Solution();
            solution.StructureChanged += delegate { };
            Project project = new Project(solution);
            project.Name = "P";
            solution.AddProject(project);
            DigitalObject o = new DigitalObject("file:///tmp/lib/av:1", "av:1", "Uno");
            project.AddDigitalObject(o);
            DigitalResource thesaurus = new DigitalResource("file:///tmp/t.rdf");
            project.AddThesaurus(thesaurus);

            // GetChildren on the empty path returns the solution itself as the single root, so the
            // tree shows a solution node above its projects.
            Assert.Same(solution, solution.GetChildren(TreePath.Empty).Cast<object>().Single());
            // The name was never set, so it shows as '', and one project gives the singular
            // "progetto".
            Assert.Equal("Soluzione '' (1 progetto)", solution.Text);
            Assert.Same(project, solution.GetChildren(new TreePath(solution)).Cast<object>().Single());
            // A project's children are folders: the thesaurus folder comes first, then the digital
            // objects.
            SolutionTreeFolder[] folders = solution.GetChildren(new TreePath(new object[] { solution, project })).Cast<SolutionTreeFolder>().ToArray();
            Assert.Equal(new[] { "Thesaurus", "Oggetti digitali" }, folders.Select(f => f.Text));
            // Thesauri are reached through the folder's ChildItemList, while digital objects are
            // reached through a path that ends in their folder.
            Assert.Same(thesaurus, folders[0].ChildItemList.Single());
            Assert.Same(o, solution.GetChildren(new TreePath(new object[] { solution, project, folders[1] })).Cast<object>().Single());
            // Adding a project, an object and a thesaurus marks the solution as modified.
            Assert.True(solution.Modified);

            project.RemoveDigitalObject(o);
            solution.ProjectList.Remove(project);
            solution.ProjectRemoved(project);
            // After the removals, the solution has no project children.
            Assert.Empty(solution.GetChildren(new TreePath(solution)).Cast<object>());
        }
    }
}
