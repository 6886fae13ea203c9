// Stand-in for Sigma's COM interface (the host program Sigma): one Sigma a process, its projects held in memory, no Sigma file format read.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace Sigma
{
    public interface ISigmaApplication
    {
        SigmaProjects Projects { get; }

        ISigmaProject ActiveProject { get; }
    }

    public interface ISigmaProject
    {
        SigmaCustomFields CustomFields { get; }

        ISigmaItem RootItem { get; }

        ISigmaItem FindItemByValue(string field, string value);

        ISigmaItem FindItemByCustomValue(string field, string value);
    }

    public interface ISigmaItem
    {
        ISigmaItem Parent { get; }

        SigmaItems Items { get; }

        SigmaCustomValues CustomValues { get; }

        object get_Value(string field);

        void set_Value(string field, object value);
    }

    public class SigmaApplicationClass : ISigmaApplication
    {
        private static readonly SigmaProjects projects = new SigmaProjects();

        public SigmaProjects Projects
        {
            get { return projects; }
        }

        public ISigmaProject ActiveProject
        {
            get { return projects.Active; }
        }
    }

    public class SigmaProjects
    {
        internal ISigmaProject Active { get; private set; }

        public ISigmaProject Add()
        {
            Active = new SigmaProject("New Sigma project");
            return Active;
        }

        public ISigmaProject AddFromFile(string fileName, bool asTemplate)
        {
            if (!File.Exists(fileName))
            {
                throw new FileNotFoundException("Sigma file not found", fileName);
            }
            // Only checks that the file exists and records its name in the description; the file's
            // contents are never read, whereas Sigma opens the project stored in that file.
            Active = new SigmaProject((asTemplate ? "Sigma project from template " : "Sigma project ") + fileName);
            return Active;
        }
    }

    internal class SigmaProject : ISigmaProject
    {
        private readonly string description;

        internal SigmaProject(string description)
        {
            this.description = description;
        }

        public SigmaCustomFields CustomFields { get; } = new SigmaCustomFields();

        public ISigmaItem RootItem { get; } = new SigmaItem(null);

        public ISigmaItem FindItemByValue(string field, string value)
        {
            return Find(RootItem, item => item.get_Value(field), value);
        }

        public ISigmaItem FindItemByCustomValue(string field, string value)
        {
            return Find(RootItem, item => item.CustomValues.get_Values(field).Value, value);
        }

        private static ISigmaItem Find(ISigmaItem parent, Func<ISigmaItem, object> read, string value)
        {
            foreach (ISigmaItem item in parent.Items)
            {
                object found = read(item);
                ISigmaItem match = found != null && found.ToString() == value ? item : Find(item, read, value);
                if (match != null)
                {
                    return match;
                }
            }
            return null;
        }

        public override string ToString()
        {
            return description;
        }
    }

    internal class SigmaItem : ISigmaItem
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        internal SigmaItem(ISigmaItem parent)
        {
            Parent = parent;
            Items = new SigmaItems(this);
        }

        public ISigmaItem Parent { get; }

        public SigmaItems Items { get; }

        public SigmaCustomValues CustomValues { get; } = new SigmaCustomValues();

        public object get_Value(string field)
        {
            object value;
            values.TryGetValue(field, out value);
            return value;
        }

        public void set_Value(string field, object value)
        {
            values[field] = value;
        }
    }

    public class SigmaItems : IEnumerable
    {
        private readonly List<ISigmaItem> items = new List<ISigmaItem>();

        private readonly ISigmaItem owner;

        internal SigmaItems(ISigmaItem owner)
        {
            this.owner = owner;
        }

        public int Count
        {
            get { return items.Count; }
        }

        public ISigmaItem Add()
        {
            ISigmaItem item = new SigmaItem(owner);
            items.Add(item);
            return item;
        }

        public void Delete(int index)
        {
            items.RemoveAt(index);
        }

        public void Remove(ISigmaItem item)
        {
            items.Remove(item);
        }

        public IEnumerator GetEnumerator()
        {
            return items.GetEnumerator();
        }
    }

    public class SigmaCustomFields
    {
        private readonly Dictionary<string, string[]> fields = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);

        public void AddOrUpdate(string name, string caption, string description)
        {
            fields[name] = new[] { caption, description };
        }
    }

    public class SigmaCustomValues
    {
        private readonly Dictionary<string, SigmaCustomValue> values = new Dictionary<string, SigmaCustomValue>(StringComparer.OrdinalIgnoreCase);

        public SigmaCustomValue get_Values(string name)
        {
            SigmaCustomValue value;
            if (!values.TryGetValue(name, out value))
            {
                value = values[name] = new SigmaCustomValue();
            }
            return value;
        }
    }

    public class SigmaCustomValue
    {
        public object Value { get; set; }
    }
}
