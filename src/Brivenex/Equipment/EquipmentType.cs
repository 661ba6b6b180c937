/*
 * Equipment kinds; EMPTY is 0, the default, followed by ten tool kinds.
 */
namespace Brivenex.Equipment
{
    public enum EquipmentType
    {
        EMPTY,
        LASER,
        PICKAXE,
        DECORATE,
        HAMMER,
        TRAILER,
        SHOVEL,
        RADIO,
        AXE,
        JACKHAMMER,
        JETPACK
    }
}
