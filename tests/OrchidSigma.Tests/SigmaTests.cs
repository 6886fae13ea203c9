/*
 * Checks the Orchid Sigma nodes against an in-memory Sigma project. Each test builds components,
 * converts them with Input as Dynamo would hand them on, and writes them with SetData. It then
 * inspects the resulting item tree through Children, Values and FindItemByValue. Each test makes
 * its own project with NewProject, and the first test expects a SetData call given a null document
 * to write into the project opened last.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dynamo.Graph.Nodes;
using Revit.Elements;
using Sigma;
using Xunit;

namespace Orchid.Tests
{
    public class SigmaTests
    {
        private static readonly List<Element> Elements = new List<Element> { new Element(11), new Element(12) };

        /// <summary>
        /// Builds a component of both elements under branch 2 Shell, then 2.1 Walls, with
        /// quantities first and second (2 and 3 unless given), unit m3 and regulation 1.5; instance
        /// picks one entry per element over one summed entry.
        /// </summary>
        private static IList Walls(bool instance, double first = 2, double second = 3)
        {
            IList tree = new List<object> { new List<object> { "2", "Shell" }, new List<object> { "2.1", "Walls" } };
            return Sigma.Component(tree, Elements, "W1", new List<double> { first, second }, "m3", 1.5, instance);
        }

        /// <summary>
        /// Takes the entry list, which is the second member of the component's first item.
        /// </summary>
        private static IList Entries(IList component)
        {
            return (IList)((IList)component[0])[1];
        }

        private static IList Input(IList component)
        {
            return (IList)NodeOutput.AsInput(component);
        }

        private static ISigmaProject NewProject()
        {
            return (ISigmaProject)Sigma.Document(null);
        }

        private static List<ISigmaItem> Children(ISigmaItem item)
        {
            return item.Items.Cast<ISigmaItem>().ToList();
        }

        /// <summary>
        /// Reads Number, Unit, Quantity, Regulation and the DynamoRevitId custom value, in the
        /// order the expected entries list them.
        /// </summary>
        private static object[] Values(ISigmaItem item)
        {
            return new[] { "Number", "Unit", "Quantity", "Regulation" }.Select(item.get_Value).Append(item.CustomValues.get_Values("DynamoRevitId").Value).ToArray();
        }

        [Fact]
        public void DocumentOpensAFileATemplateOrANewProject()
        {
            // GetTempFileName creates an empty file and the .sit file is written as well, so both
            // paths exist when Document checks them; the .sit extension is what makes Document
            // open it as a template.
            string file = Path.GetTempFileName();
            string template = Path.ChangeExtension(file, ".sit");
            File.WriteAllText(template, "");
            Assert.Equal("Sigma project " + file, Sigma.Document(file).ToString());
            Assert.Equal("Sigma project from template " + template, Sigma.Document(template).ToString());
            File.Delete(file);
            File.Delete(template);
            ISigmaProject project = NewProject();
            Assert.Equal("New Sigma project", project.ToString());
            // The null document resolves to the project NewProject has just made, so its root
            // gains the Shell branch.
            Assert.Equal("1 Component transferred", Sigma.SetData(null, null, false, Input(Walls(false))));
            Assert.Equal("Shell", Children(project.RootItem).Single().get_Value("Text"));
        }

        [Fact]
        public void ComponentSumsTheQuantitiesOrKeepsAnEntryPerInstance()
        {
            // Without instance the quantities add up, 2 + 3 = 5, and the entry keeps both element
            // ids; with instance each element keeps its own quantity and id.
            Assert.Equal(new object[] { "W1", "m3", 5.0, 1.5, new List<int> { 11, 12 } }, Entries(Walls(false)).Cast<object>().Single());
            Assert.Equal(new object[] { new object[] { "W1", "m3", 2.0, 1.5, 11 }, new object[] { "W1", "m3", 3.0, 1.5, 12 } }, Entries(Walls(true)));
            // An empty tree and no unit, regulation or instance argument give the defaults m2 and
            // 1.0.
            IList single = Sigma.Component(new List<object>(), Elements.Take(1).ToList(), "W1", new List<double> { 4 });
            Assert.Equal(new object[] { "W1", "m2", 4.0, 1.0, 11 }, Entries(single)[0]);
        }

        [Fact]
        public void SetDataWritesAComponentIntoItsTree()
        {
            ISigmaProject project = NewProject();
            Sigma.SetData(project, null, false, Input(Walls(false)));
            ISigmaItem walls = project.FindItemByValue("Number", "2.1");
            Assert.Same(project.RootItem, walls.Parent.Parent);
            // The summed entry becomes one item whose DynamoRevitId joins both ids as 11, 12.
            Assert.Equal(new object[] { "W1", "m3", 5.0, 1.5, "11, 12" }, Values(Children(walls).Single()));
        }

        [Fact]
        public void SetDataPutsTheTreesUnderOneBranchRootAndClearsIt()
        {
            ISigmaProject project = NewProject();
            IList building = new ArrayList { "1", "Building" };
            Sigma.SetData(project, building, false, Input(Walls(false)));
            IList roof = Sigma.Component(new List<object> { new List<object> { "3", "Roof" } }, Elements, "R1", new List<double> { 1, 1 });
            // Passing true clears the Building branch first, so the Shell tree from the first call
            // is gone and Roof is its only child; the branch root is reused, not added a second
            // time.
            Sigma.SetData(project, building, true, Input(roof));
            ISigmaItem root = Children(project.RootItem).Single();
            Assert.Equal("Building", root.get_Value("Text"));
            Assert.Equal("Roof", Children(root).Single().get_Value("Text"));
        }

        [Fact]
        public void SetDataAgainUpdatesTheItemsOfTheSameElements()
        {
            ISigmaProject project = NewProject();
            Sigma.SetData(project, null, false, Input(Walls(true)));
            // The second transfer, with 4 and 6, matches items by element id, so the two items are
            // updated in place instead of doubled; the message counts the two entries.
            Assert.Equal("2 Components transferred", Sigma.SetData(project, null, false, Input(Walls(true, 4, 6))));
            List<ISigmaItem> items = Children(project.FindItemByValue("Number", "2.1"));
            Assert.Equal(new[] { new object[] { "W1", "m3", 4.0, 1.5, "11" }, new object[] { "W1", "m3", 6.0, 1.5, "12" } }, items.Select(Values));
        }

        [Fact]
        public void ClearingEmptiesTheBranch()
        {
            ISigmaProject project = NewProject();
            Sigma.SetData(project, null, false, Input(Walls(true)));
            // Clearing 2 Shell removes the 2.1 Walls branch below it but keeps item 2 itself.
            Assert.Equal("Sub Component(s) cleaned", Sigma.Clearing(project, new ArrayList { "2", "Shell" }));
            Assert.Empty(Children(project.FindItemByValue("Number", "2")));
        }

        [Fact]
        public void DeleteRemovesTheBranch()
        {
            ISigmaProject project = NewProject();
            Sigma.SetData(project, null, false, Input(Walls(true)));
            // Delete removes the 2.1 Walls item together with its entries from under item 2.
            Assert.Equal("Branch deleted", Sigma.Delete(project, new ArrayList { "2.1", "Walls" }));
            Assert.Empty(Children(project.FindItemByValue("Number", "2")));
        }

        [Fact]
        public void ClearingAndDeleteOfAMissingBranchSaySo()
        {
            ISigmaProject project = NewProject();
            // Number 2 exists, but its text is Shell, so a branch is found only when both number
            // and text match.
            IList branch = new ArrayList { "2", "Nowhere" };
            Sigma.SetData(project, null, false, Input(Walls(false)));
            // Both calls throw a plain Exception instead of returning a message string.
            Assert.Equal("The branch was not found in the Sigma project.", Assert.Throws<Exception>(() => Sigma.Clearing(project, branch)).Message);
            Assert.Equal("The branch was not found in the Sigma project.", Assert.Throws<Exception>(() => Sigma.Delete(project, branch)).Message);
        }
    }
}
