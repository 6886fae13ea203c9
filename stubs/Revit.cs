// Stand-in for Dynamo for Revit's element (the host program Revit): an element and its id.
namespace Revit.Elements
{
    public class Element
    {
        public Element(int id)
        {
            Id = id;
        }

        public int Id { get; }
    }
}
