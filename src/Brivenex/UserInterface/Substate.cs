/*
 * Interface substates for the active tool or design mode; EMPTY is 0 and the default.
 */
namespace Brivenex.UserInterface
{
    public enum Substate
    {
        EMPTY,

        /// <summary>
        /// TOOL_ entries follow EquipmentType's order, with extra laser and decorate variants, so
        /// their numbers differ from it.
        /// </summary>
        TOOL_LASER,
        TOOL_LASER_ROAD,
        TOOL_LASER_SIDEWALK,
        TOOL_LASER_DESIGN,
        TOOL_LASER_BLUEPRINT,
        TOOL_PICKAXE,
        TOOL_DECORATE,
        TOOL_DECORATE_ACTIVE,
        TOOL_HAMMER,
        TOOL_TRAILER,

        TOOL_SHOVEL,
        TOOL_RADIO,
        TOOL_AXE,

        DESIGN_DESIGN,
        DESIGN_DECORATE,
        DESIGN_DECORATE_ACTIVE,
        DESIGN_DECORATE_STAIRS,
        DESIGN_PAINT,

        /// <summary>
        /// Each roof type gets an inactive and active pair, in RoofType order from HIPPED to
        /// STEEPLE.
        /// </summary>
        DESIGN_ROOF_HIPPED_INACTIVE,
        DESIGN_ROOF_HIPPED_ACTIVE,

        /// <summary>
        /// Mansard has four entries, one per combination of two inactive or active flags.
        /// </summary>
        DESIGN_ROOF_MANSARD_INACTIVE_INACTIVE,
        DESIGN_ROOF_MANSARD_INACTIVE_ACTIVE,

        DESIGN_ROOF_MANSARD_ACTIVE_INACTIVE,
        DESIGN_ROOF_MANSARD_ACTIVE_ACTIVE,

        DESIGN_ROOF_GABLED_INACTIVE,
        DESIGN_ROOF_GABLED_ACTIVE,

        DESIGN_ROOF_LEAN_TO_INACTIVE,
        DESIGN_ROOF_LEAN_TO_ACTIVE,

        DESIGN_ROOF_SAWTOOTH_INACTIVE,
        DESIGN_ROOF_SAWTOOTH_ACTIVE,

        DESIGN_ROOF_BARREL_INACTIVE,
        DESIGN_ROOF_BARREL_ACTIVE,

        DESIGN_ROOF_STEEPLE_INACTIVE,
        DESIGN_ROOF_STEEPLE_ACTIVE,

        DESIGN_ENTRY_SELECT,
        DESIGN_ROOF_TYPE
    }
}
