/*
 * Runs the Orchid Sigma nodes end to end outside Dynamo. It opens a Sigma document and builds two
 * components from Revit elements. Their joined output is turned into node input the way Dynamo
 * would pass it on, and both are transferred under one branch root. It then prints the item tree,
 * clears one branch, deletes another and prints the tree again, so the console shows the effect of
 * each call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Dynamo.Graph.Nodes;
using Revit.Elements;
using Sigma;

namespace Orchid.SigmaGraph
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            // With no argument a null path is passed, which the tests expect to give a new empty
            // project; a path opens that file instead.
            object document = Sigma.Document(args.Length > 0 ? args[0] : null);
            Console.WriteLine("Document: " + document);
            // Each tree entry is a number and text pair naming one branch level, here 1.1 Shell
            // above 1.1.1 Walls; unit, regulation and instance flag are left at their defaults.
            IList walls = Sigma.Component(new List<object> { new List<object> { "1.1", "Shell" }, new List<object> { "1.1.1", "Walls" } }, new List<Element> { new Element(101), new Element(102) }, "W-01", new List<double> { 12.5, 7.5 });
            Console.WriteLine("Component: " + Show(walls));
            // By what the tests expect, true as the last argument keeps one entry per element, 40
            // and 35, instead of one summed entry of 75.
            IList slabs = Sigma.Component(new List<object> { new List<object> { "1.2", "Floors" } }, new List<Element> { new Element(201), new Element(202) }, "S-01", new List<double> { 40, 35 }, "m3", 2, true);
            Console.WriteLine("Component: " + Show(slabs));
            // The two component lists are joined into one, and AsInput turns every int into a long
            // and every list into an ArrayList, the form SetData receives from Dynamo.
            IList components = (IList)NodeOutput.AsInput(walls.Cast<object>().Concat(slabs.Cast<object>()).ToList());
            Console.WriteLine("SetData: " + Sigma.SetData(document, new ArrayList { "1", "Building" }, false, components));
            Print(((ISigmaProject)document).RootItem, 0);
            Console.WriteLine("Clearing: " + Sigma.Clearing(document, new ArrayList { "1.1", "Shell" }));
            Console.WriteLine("Delete: " + Sigma.Delete(document, new ArrayList { "1.2", "Floors" }));
            Print(((ISigmaProject)document).RootItem, 0);
        }

        private static string Show(object value)
        {
            // Strings are excluded because they are IEnumerable of chars; other lists print nested
            // in brackets, and the invariant culture keeps 12.5 written with a dot.
            IEnumerable list = value as IEnumerable;
            if (list == null || value is string)
            {
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            return "[" + string.Join(", ", list.Cast<object>().Select(Show)) + "]";
        }

        private static void Print(ISigmaItem item, int depth)
        {
            string[] fields = { "Number", "Text", "Unit", "Quantity", "Regulation" };
            foreach (ISigmaItem child in item.Items)
            {
                // Each child's line shows its five fields and its DynamoRevitId custom value,
                // indented two spaces per level, before its own children are printed below it.
                object[] values = fields.Select(child.get_Value).Append(child.CustomValues.get_Values("DynamoRevitId").Value).ToArray();
                Console.WriteLine(new string(' ', 2 * depth) + string.Join(" | ", values.Select(Show)));
                Print(child, depth + 1);
            }
        }
    }
}
