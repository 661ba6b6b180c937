/*
 * Kinds of structure; NONE is last, value 12, so the default value 0 is HOUSE, not NONE.
 */
namespace Brivenex.City.Structure
{
    public enum StructureType
    {
        HOUSE,
        GROCERY_STORE,
        DEPARTMENT_STORE,
        POLICE_STATION,
        FIRE_STATION,
        HOSPITAL,
        RECYCLING_PLANT,
        RESTAURANT,
        ENTERTAINMENT,
        SALON,
        SCHOOL,
        PARK,
        NONE
    }
}
