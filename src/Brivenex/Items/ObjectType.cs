/*
 * Whether an object is a placement, a design, a material or customization.
 */
namespace Brivenex.Items
{
    public enum ObjectType
    {
        PLACEMENT,
        DESIGN,
        MATERIAL,
        CUSTOMIZATION
    }
}
