/*
 * Clothing slots a character can customize, from hat to belt.
 */
namespace Brivenex.Customization
{
    public enum ClothingType
    {
        HAT,
        HEAD,
        FACE,
        SKIN,
        BODY,
        BELT
    }
}
