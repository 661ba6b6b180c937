// Stand-in for the community InspectorButton attribute: the editor would draw a button for the field; there is no editor here.
using System;

[AttributeUsage(AttributeTargets.Field)]
public class InspectorButtonAttribute : Attribute
{
    public readonly string label;
    public bool isActiveInEditor;

    public InspectorButtonAttribute(string label)
    {
        this.label = label;
    }
}
