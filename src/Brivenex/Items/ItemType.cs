/*
 * Item categories, from outdoor nature and town items to building parts such as doors, roofing and
 * dormers.
 */
namespace Brivenex.Items
{
    public enum ItemType
    {
        NATURE,
        TOWN_ITEM,
        LIGHT,
        TRAFFIC,
        DOORS,
        WINDOWS,
        STAIRS,
        WALL_LIGHT,
        WALL_ITEM,
        FLOORING,
        WALLS,
        ROOFING,
        DORMERS,
        CUSTOMIZATION
    }
}
