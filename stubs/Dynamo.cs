// Stand-in for Dynamo (the host program): the attributes the nodes carry, and how Dynamo hands one node's list output to the next node.
using System;
using System.Collections;

namespace Autodesk.DesignScript.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter)]
    public class DefaultArgumentAttribute : Attribute
    {
        public DefaultArgumentAttribute(string argument)
        {
        }
    }
}

namespace Dynamo.Graph.Nodes
{
    [AttributeUsage(AttributeTargets.Method)]
    public class NodeCategoryAttribute : Attribute
    {
        public NodeCategoryAttribute(string category)
        {
        }
    }

    public static class NodeOutput
    {
        public static object AsInput(object output)
        {
            if (output is int)
            {
                return Convert.ToInt64(output);
            }
            IList list = output as IList;
            if (list == null)
            {
                return output;
            }
            ArrayList input = new ArrayList();
            foreach (object value in list)
            {
                input.Add(AsInput(value));
            }
            return input;
        }
    }
}
