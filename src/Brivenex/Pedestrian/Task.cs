/*
 * Pedestrian tasks; HOME through SCHOOL each sit one above the StructureType entry of the same
 * place.
 */
namespace Brivenex.Pedestrian
{
    public enum Task
    {
        WANDER,
        HOME,
        GROCERY_STORE,
        DEPARTMENT_STORE,
        POLICE_STATION,
        FIRE_STATION,
        HOSPITAL,
        RECYCLING_PLANT,
        RESTAURANT,
        ENERTAINMENT,
        SALON,
        SCHOOL,
        NATURE
    }
}
