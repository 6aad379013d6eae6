/*
 * Checks how a Creation appears through component-model type converters and property descriptors,
 * which is the path a PropertyGrid takes to show and edit it. MakeCreation builds one sample with
 * a title, a person and an organization as creators, a place and a date. The tests read that
 * sample back in three ways: as converter text, as one descriptor per collection item, and through
 * a real PropertyGrid on a shown form.
 */
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace AVIndexer.Tests
{
    public class CreationTests
    {
        /// <summary>
        /// Builds the shared sample with one Italian title, a person as interviewee and an
        /// organization as producer, so that both the counts and both agent kinds can be checked.
        /// </summary>
        static Creation MakeCreation()
        {
            Creation creation = new Creation();
            creation.Title.Add(new LangText("it", "Intervista"));
            creation.Creator.Add(new Creator(Role.Interviewee, new Person("Rossi", "Anna")));
            creation.Creator.Add(new Creator(Role.Producer, new Organization("Istituto Luce")));
            creation.CreationCoordinates.Location.Name = "Roma";
            creation.CreationCoordinates.Date = "2020-05-01";
            return creation;
        }

        /// <summary>
        /// Converts the named property's value with that property's own converter, as the grid
        /// does. A name that does not exist gives a null descriptor and then a
        /// NullReferenceException.
        /// </summary>
        static string AsText(object component, string property)
        {
            PropertyDescriptor pd = TypeDescriptor.GetProperties(component)[property];
            return pd.Converter.ConvertToString(pd.GetValue(component));
        }

        [Fact]
        public void ConvertersSummarizeTheCreation()
        {
            Creation creation = MakeCreation();

            Assert.Equal("Titoli (1)", AsText(creation, "Title"));
            Assert.Equal("Creatori (2)", AsText(creation, "Creator"));
            // MakeCreation does not set the "(IT)" that appears in this text.
            Assert.Equal("Roma (IT), 2020-05-01", AsText(creation, "CreationCoordinates"));
            Assert.Equal("(it) Intervista", TypeDescriptor.GetConverter(creation.Title[0]).ConvertToString(creation.Title[0]));
            // A person entry reads surname, then given name, then the role in Italian in brackets.
            Assert.Equal("Rossi, Anna (intervistato)", TypeDescriptor.GetConverter(creation.Creator[0]).ConvertToString(creation.Creator[0]));
            Assert.Equal("Istituto Luce (produttore)", TypeDescriptor.GetConverter(creation.Creator[1]).ConvertToString(creation.Creator[1]));
        }

        [Fact]
        public void RoleAndAgentTypeShowAndTakeTheirItalianDescriptions()
        {
            Creator creator = new Creator();
            PropertyDescriptor role = TypeDescriptor.GetProperties(creator)["Role"];
            PropertyDescriptor agentType = TypeDescriptor.GetProperties(creator)["AgentType"];

            // A new Creator's role shows as "Creatore". The converters below turn such Italian
            // descriptions back into values, so SetValue receives an enum value and not text.
            Assert.Equal("Creatore", role.Converter.ConvertToString(creator.Role));
            role.SetValue(creator, role.Converter.ConvertFromString("Intervistatore"));
            agentType.SetValue(creator, agentType.Converter.ConvertFromString("Organizzazione"));

            Assert.Equal(Role.Interviewer, creator.Role);
            Assert.NotNull(creator.AsOrganization);
            Assert.Null(creator.AsPerson);

            // A creator loaded as an organization and turned into a person has empty names.
            Creator loaded = new Creator(Role.Producer, new Organization("Istituto Luce"));
            agentType.SetValue(loaded, agentType.Converter.ConvertFromString("Persona"));
            Assert.Equal("", loaded.AsPerson.ToString());
        }

        [Fact]
        public void CollectionsShowOneEditableEntryPerItem()
        {
            Creation creation = MakeCreation();
            // Each collection gives one descriptor per item, and its DisplayName is the item's
            // text without the role.
            PropertyDescriptor[] creators = creation.Creator.GetProperties().Cast<PropertyDescriptor>().ToArray();
            PropertyDescriptor title = creation.Title.GetProperties().Cast<PropertyDescriptor>().Single();

            Assert.Equal(new[] { "Rossi, Anna", "Istituto Luce" }, creators.Select(c => c.DisplayName));
            Assert.Equal("Intervista", title.DisplayName);
            Assert.True(creators[1].ShouldSerializeValue(creation.Creator));
            // Replacing an item through its descriptor also updates that descriptor's DisplayName.
            // After ResetValue, ShouldSerializeValue turns false.
            creators[0].SetValue(creation.Creator, new Creator(Role.Creator, new Person("Bianchi", "Luca")));
            Assert.Equal("Bianchi, Luca", creators[0].DisplayName);
            creators[1].ResetValue(creation.Creator);
            Assert.False(creators[1].ShouldSerializeValue(creation.Creator));
        }

        [Fact]
        public void PropertyGridShowsTheWholeCreation()
        {
            using (Form form = new Form())
            {
                PropertyGrid grid = new PropertyGrid { Dock = DockStyle.Fill };
                form.Controls.Add(grid);
                form.Show();
                // The object is assigned after the form is shown. ExpandAllGridItems and DoEvents
                // then let the grid build its items before they are read.
                grid.SelectedObject = MakeCreation();
                grid.ExpandAllGridItems();
                Application.DoEvents();

                // Climbs from the selected item to the root, so the search covers every expanded
                // item, nested properties included.
                GridItem root = grid.SelectedGridItem;
                while (root.Parent != null) root = root.Parent;
                Assert.Contains("Luogo", Flatten(root).Select(i => i.Label));
            }
        }

        /// <summary>
        /// Depth-first walk that yields each item before its children.
        /// </summary>
        static System.Collections.Generic.IEnumerable<GridItem> Flatten(GridItem item)
        {
            yield return item;
            foreach (GridItem child in item.GridItems)
                foreach (GridItem g in Flatten(child))
                    yield return g;
        }
    }
}
