/*
 * Top-level interface screens, from main menu and loading screen through tool menus to pause,
 * options and confirmation; EMPTY, value 0, is the default.
 */
namespace Brivenex.UserInterface
{
    public enum InterfaceState
    {
        EMPTY,
        MAIN_MENU,
        TERRAIN_SETTINGS,
        KEYBOARD,
        NUMBERPAD,
        LOADING_SCREEN,
        EQUIPMENT,
        VEHICLES,
        DESIGN,
        ITEM_MENU,
        COMPASS,
        INVENTORY,
        TRAILER,
        WARDROBE,
        BUILDTEAM,
        BLUEPRINTS,
        BLUEPRINTS_SAVE,
        PAUSE_MENU,
        LOAD_MENU,
        OPTIONS,
        CONFIRMATION
    }
}
