using System;
using System.IO;
using System.Linq;
using Aga.Controls.Tree;
using AVIndexer;
using Xunit;

namespace AVIndexer.Tests
{
    public class SolutionTests
    {
        [Fact]
        public void SaveAndLoadKeepTheProjectsObjectsAndThesauri()
        {
            string fileName = Path.GetTempFileName();
            Solution solution = new Solution();
            solution.Name = "Prova";
            Project project = new Project(solution);
            project.Name = "Interviste";
            project.Type = Project.FedoraCommonsDigitalLibrary;
            project.AddDigitalObject(new DigitalObject("http://127.0.0.1:8380/fedora/objects/av:1", "av:1", "Intervista 1"));
            project.AddThesaurus(new DigitalResource("file:///tmp/soggetti.rdf"));
            solution.ProjectAdded(project);
            solution.ProjectList.Add(project);
            solution.Save(fileName);
            Assert.False(solution.Modified);

            Solution loaded = new Solution();
            loaded.Load(fileName);
            Project p = loaded.ProjectList.Single();
            Assert.Equal("Prova", loaded.Name);
            Assert.Equal(new object[] { "Interviste", Project.FedoraCommonsDigitalLibrary }, new object[] { p.Name, p.Type });
            DigitalObject o = p.DigitalObjectList.Single();
            Assert.Equal(new object[] { "av:1", "Intervista 1", "http://127.0.0.1:8380/fedora/objects/av:1" }, new object[] { o.Id, o.Label, o.Uri.AbsoluteUri });
            Assert.Equal("file:///tmp/soggetti.rdf", p.ThesaurusList.Single().Uri.AbsoluteUri);
        }
    }
}
