/*
 * Builds cost-component trees from Revit elements and writes them into a Sigma project through
 * Dynamo nodes. Component packs element ids and quantities into bundles. SetData picks or creates
 * a branch root and can empty it first. For each bundle it then walks or creates the branch path
 * with ComponentTree and writes the entries under the last branch with ComponentItem. Clearing and
 * Delete find a branch by number and text and empty it or remove it. The static project and root
 * fields are shared state, and each action reassigns them before the helpers read them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Autodesk.DesignScript.Runtime;
using Dynamo.Graph.Nodes;
using Orchid.Notifications;
using Revit.Elements;
using Sigma;

namespace Orchid
{
    public class Sigma
    {
        /// <summary>
        /// Set by SetData, Clearing, Delete and Document; ComponentTree and ComponentItem search
        /// this project, so it must be assigned before they run.
        /// </summary>
        internal static ISigmaProject project;

        /// <summary>
        /// The branch SetData writes under; Clearing and Delete overwrite it with the branch they
        /// found.
        /// </summary>
        internal static ISigmaItem root;

        private Sigma()
        {
        }

        /// <summary>
        /// Breadth-first search that starts by testing the given item itself and returns the first
        /// match in level order, or null. An empty number is turned into null so it matches items
        /// whose Number reads back as null; text is not normalised the same way.
        /// </summary>
        internal static ISigmaItem FindItem(ISigmaItem item, string number, string text)
        {
            number = (string.IsNullOrEmpty(number) ? null : number);
            Queue<ISigmaItem> queue = new Queue<ISigmaItem>();
            queue.Enqueue(item);
            while (queue.Count > 0)
            {
                ISigmaItem current = queue.Dequeue();
                string itemNumber = (string)current.get_Value("Number");
                string itemText = (string)current.get_Value("Text");
                if (number == itemNumber && text == itemText)
                {
                    return current;
                }
                foreach (ISigmaItem child in current.Items)
                {
                    queue.Enqueue(child);
                }
            }
            return null;
        }

        internal static void ComponentClearing(ISigmaItem root)
        {
            // Count is read once because each Delete(0) shrinks the list: with 4 children,
            // re-reading Count would delete at i=0 and i=1, then stop with 2 left.
            int count = root.Items.Count;
            for (int i = 0; i < count; i++)
            {
                root.Items.Delete(0);
            }
        }

        /// <summary>
        /// Each entry is [number, unit, quantity, regulation, id or id list] as built by Component.
        /// A list of ids 101 and 102 becomes the key "101, 102". An item with that key is reused
        /// only if it is a direct child of tree; otherwise a new child with placeholder text is
        /// added. Unit, quantity and regulation are written in both cases, so rerunning updates
        /// rather than duplicates.
        /// </summary>
        internal static void ComponentItem(ArrayList entries, ISigmaItem tree)
        {
            string id = null;
            ISigmaItem item = null;
            foreach (ArrayList entry in entries)
            {
                if (entry[4] is int || entry[4] is long)
                {
                    id = Convert.ToString(entry[4]);
                }
                else
                {
                    ArrayList ids = entry[4] as ArrayList;
                    id = string.Join(", ", ids.ToArray());
                }
                item = project.FindItemByCustomValue("DynamoRevitId", id);
                if (item == null || item.Parent != tree)
                {
                    item = tree.Items.Add();
                    item.set_Value("Number", entry[0]);
                    item.set_Value("Text", "to be updated via library");
                    item.CustomValues.get_Values("DynamoRevitId").Value = id;
                }
                item.set_Value("Unit", entry[1]);
                item.set_Value("Quantity", entry[2]);
                item.set_Value("Regulation", entry[3]);
            }
        }

        /// <summary>
        /// Recursively takes levels from the front, each [number, text], one per step; count 0
        /// returns tree itself. For levels [["1","A"],["1.2","B"]] with count 2, it finds or adds
        /// "1" under tree, then "1.2" under that, and returns the "1.2" item. RemoveAt empties the
        /// caller's levels list.
        /// </summary>
        internal static ISigmaItem ComponentTree(ArrayList levels, int count, ISigmaItem tree)
        {
            if (count == 0)
            {
                return tree;
            }
            ArrayList level = levels[0] as ArrayList;
            string number = level[0].ToString();
            // The Number lookup searches the whole project, so a match is kept only when it sits
            // directly under tree.
            ISigmaItem branch = project.FindItemByValue("Number", number);
            if (branch == null || branch.Parent != tree)
            {
                branch = tree.Items.Add();
                branch.set_Value("Number", level[0]);
                branch.set_Value("Text", level[1]);
            }
            levels.RemoveAt(0);
            return Sigma.ComponentTree(levels, count - 1, branch);
        }

        [NodeCategory("Actions")]
        public static object Document([DefaultArgument("null")] string file)
        {
            // Files with a .sit extension are opened with the flag true and other paths with
            // false. An empty path creates a new project, and the result is meant to be passed as
            // document to the other nodes.
            ISigmaApplication application = new SigmaApplicationClass();
            if (!string.IsNullOrEmpty(file))
            {
                if (Path.GetExtension(file) != ".sit")
                {
                    project = application.Projects.AddFromFile(file, false);
                }
                else
                {
                    project = application.Projects.AddFromFile(file, true);
                }
            }
            else
            {
                project = application.Projects.Add();
            }
            return project;
        }

        [NodeCategory("Actions")]
        public static string SetData([DefaultArgument("null")] object document, [DefaultArgument("null")] IList branchRoot, [DefaultArgument("false")] bool clearing, IList component)
        {
            // When document is not an ISigmaProject, the active project of a new application
            // object is used.
            project = document as ISigmaProject ?? new SigmaApplicationClass().ActiveProject;
            if (project == null)
            {
                throw new Exception(SigmaNotif.NoSigmaProject);
            }
            // Makes sure the DynamoRevitId field exists before ComponentItem reads and writes it.
            project.CustomFields.AddOrUpdate("DynamoRevitId", "DynamoRevitId", "RevitId passed from dynamo");
            root = project.RootItem;
            // branchRoot is [number, text] and is used only when text is non-empty. If no matching
            // item is found, a new top-level item is added under the project root.
            if (branchRoot != null)
            {
                string number = (string)branchRoot[0];
                string text = (string)branchRoot[1];
                if (!string.IsNullOrEmpty(text))
                {
                    root = Sigma.FindItem(root, number, text);
                    if (root == null || root.get_Value("text") == null)
                    {
                        root = project.RootItem.Items.Add();
                        root.set_Value("Text", text);
                        root.set_Value("Number", number);
                    }
                }
            }
            // Clearing before writing removes every existing child, so the branch is rebuilt only
            // from this run's bundles.
            if (clearing)
            {
                Sigma.ComponentClearing(root);
            }
            int count = 0;
            // Each bundle is [levels, entries], the shape Component returns inside its outer list.
            foreach (ArrayList bundle in component)
            {
                ArrayList levels = bundle[0] as ArrayList;
                ArrayList entries = bundle[1] as ArrayList;
                count += entries.Count;
                Sigma.ComponentItem(entries, Sigma.ComponentTree(levels, levels.Count, root));
            }
            // A total of 0 or 1 both give the singular message.
            return count > 1 ? string.Format("{0} Components transferred", count) : "1 Component transferred";
        }

        [NodeCategory("Actions")]
        public static string Clearing([DefaultArgument("null")] object document, IList branch)
        {
            project = document as ISigmaProject ?? new SigmaApplicationClass().ActiveProject;
            if (project == null)
            {
                throw new Exception(SigmaNotif.NoSigmaProject);
            }
            root = project.RootItem;
            string number = (string)branch[0];
            string text = (string)branch[1];
            // Clearing keeps the found branch and removes only its children. branch must hold at
            // least a number and a text.
            root = Sigma.FindItem(root, number, text);
            if (root == null)
            {
                throw new Exception(SigmaNotif.NoSigmaBranch);
            }
            Sigma.ComponentClearing(root);
            return "Sub Component(s) cleaned";
        }

        [NodeCategory("Actions")]
        public static string Delete([DefaultArgument("null")] object document, IList branch)
        {
            project = document as ISigmaProject ?? new SigmaApplicationClass().ActiveProject;
            if (project == null)
            {
                throw new Exception(SigmaNotif.NoSigmaProject);
            }
            root = project.RootItem;
            string number = (string)branch[0];
            string text = (string)branch[1];
            root = Sigma.FindItem(root, number, text);
            if (root == null)
            {
                throw new Exception(SigmaNotif.NoSigmaBranch);
            }
            // Removes the found branch together with its whole subtree from its parent's item
            // list.
            root.Parent.Items.Remove(root);
            return "Branch deleted";
        }

        /// <summary>
        /// quantity is read in step with element by position. Several elements with instance false
        /// give one entry whose amount is the sum, for example 2.5 + 3.0 = 5.5, and whose last
        /// field is the list of ids. instance true gives one entry per element. A single element
        /// always gives one entry from quantity[0].
        /// </summary>
        [NodeCategory("Create")]
        public static IList Component(IList componentTree, List<Element> element, string code, List<double> quantity, string sigmaUnit = "m2", double sigmaRegulation = 1, bool instance = false)
        {
            IList entries = new List<object>();
            IList component = new List<object>();
            double amount = 0;
            if (element.Count != 1)
            {
                if (!instance)
                {
                    List<int> ids = new List<int>();
                    int index = 0;
                    foreach (Element item in element)
                    {
                        amount += quantity[index];
                        ids.Add(item.Id);
                        index++;
                    }
                    entries.Add(new List<object>()
                    {
                        code,
                        sigmaUnit,
                        amount,
                        sigmaRegulation,
                        ids
                    });
                }
                else
                {
                    int index = 0;
                    foreach (Element item in element)
                    {
                        amount = quantity[index];
                        entries.Add(new List<object>()
                        {
                            code,
                            sigmaUnit,
                            amount,
                            sigmaRegulation,
                            item.Id
                        });
                        index++;
                    }
                }
            }
            else
            {
                amount = quantity[0];
                entries.Add(new List<object>()
                {
                    code,
                    sigmaUnit,
                    amount,
                    sigmaRegulation,
                    element[0].Id
                });
            }
            // Wrapped in an outer list so SetData can iterate the result as a list of bundles.
            component.Add(new List<object>()
            {
                componentTree,
                entries
            });
            return component;
        }
    }
}
