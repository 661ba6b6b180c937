/*
 * Drives the equipment screen of the in-game interface. It keeps a current substate, hooks
 * interface input events to its handlers while input is on, and fills the action bar for each
 * substate. OnEnable subscribes to item-menu and blueprint selections; these switch the substate
 * between the two decorate modes or into blueprint laser mode. SetInput(true/false) adds or
 * removes the general input handlers plus the next/previous equip handlers tied to the current
 * substate. Within this class the substate changes only through the SetMenuSubstate overloads,
 * which unbind input for the old substate, store the new one, rebind and repopulate the bar. The
 * remaining public methods forward tool actions to the player, start delayed removal of the
 * targeted item or structure, or summon the trailer near the player.
 */
#region Using Statements

using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Random = UnityEngine.Random;

using Brivenex.Player;
using Brivenex.Input;
using Brivenex.Items;
using Brivenex.Equipment;

using Brivenex.UserInterface;
using Brivenex.UserInterface.ItemMenu;
using Brivenex.UserInterface.Blueprint;
#endregion

namespace Brivenex.UserInterface
{
    /// <summary>
    /// Both a field and its enum type are named Substate. Expressions such as Substate.EMPTY
    /// resolve to the enum member, while a bare Substate in an expression reads the field.
    /// </summary>
    public class Equipment : Interface
    {
        /// <summary>
        /// Bar that SetMenuSubstate populates and that ActionLeft, ActionRight and ActionMain
        /// forward to. While it is unassigned, every SetMenuSubstate overload does nothing, and the
        /// substate does not change either.
        /// </summary>
        [SerializeField]
        public ActionBar ActionBar;
        /// <summary>
        /// Current substate. SetInput(bool) reads it to choose the next/previous bindings, so it
        /// must hold the substate whose handlers are actually bound when input is turned off.
        /// </summary>
        [SerializeField]
        public Substate Substate;

        public Equipment()
        {
        }


        public void OnEnable()
        {
            // Each subscription is guarded by a flag, so a second OnEnable without an OnDisable in
            // between does not add the handler twice. A multicast event would otherwise call it
            // twice per selection.
            if (!listening_ItemMenu_OnSelectItem)
            {
                ItemMenu.ItemMenu.OnSelectItem += OnSelectItem;
                listening_ItemMenu_OnSelectItem = true;
            }
            if (!listening_Blueprint_OnSelectBlueprint)
            {
                Blueprint.Blueprint.OnSelectBlueprint += OnSelectBlueprint;
                listening_Blueprint_OnSelectBlueprint = true;
            }
            // Calls SetMenuSubstate on the player's equipment object, not on this class's
            // overloads. OnEnable does not call SetInput(true) itself, so input handlers stay
            // unbound until something else enables them.
            Player.Player.Instance.Equipment.SetMenuSubstate();
        }

        public override void OnDisable()
        {
            // Input is released before the selection events. SetInput(false) ends with
            // SetInput(Substate, false), so the next/previous bindings of the current substate are
            // also removed here.
            SetInput(false);

            if (listening_ItemMenu_OnSelectItem)
            {
                ItemMenu.ItemMenu.OnSelectItem -= OnSelectItem;
                listening_ItemMenu_OnSelectItem = false;
            }
            if (listening_Blueprint_OnSelectBlueprint)
            {
                Blueprint.Blueprint.OnSelectBlueprint -= OnSelectBlueprint;
                listening_Blueprint_OnSelectBlueprint = false;
            }
        }

        /// <summary>
        /// Adds or removes the eight general handlers (four actions, four navigation directions) on
        /// the static InterfaceInput events, then the substate-specific ones. Each pairing is
        /// guarded by its listening flag, so calling it twice with the same state is harmless and
        /// an unsubscribe is only attempted for a handler that was added.
        /// </summary>
        public override void SetInput(bool state)
        {
            if (state)
            {
                if (!listening_InterfaceInput_OnActionPrimary)
                {
                    InterfaceInput.OnActionPrimary += ActionPrimary;
                    listening_InterfaceInput_OnActionPrimary = true;
                }
                if (!listening_InterfaceInput_OnActionMain)
                {
                    InterfaceInput.OnActionMain += ActionMain;
                    listening_InterfaceInput_OnActionMain = true;
                }
                if (!listening_InterfaceInput_OnActionLeft)
                {
                    InterfaceInput.OnActionLeft += ActionLeft;
                    listening_InterfaceInput_OnActionLeft = true;
                }
                if (!listening_InterfaceInput_OnActionRight)
                {
                    InterfaceInput.OnActionRight += ActionRight;
                    listening_InterfaceInput_OnActionRight = true;
                }

                if (!listening_InterfaceInput_OnNavigateUp)
                {
                    InterfaceInput.OnNavigateUp += NavigateUp;
                    listening_InterfaceInput_OnNavigateUp = true;
                }
                if (!listening_InterfaceInput_OnNavigateDown)
                {
                    InterfaceInput.OnNavigateDown += NavigateDown;
                    listening_InterfaceInput_OnNavigateDown = true;
                }
                if (!listening_InterfaceInput_OnNavigateRight)
                {
                    InterfaceInput.OnNavigateRight += NavigateRight;
                    listening_InterfaceInput_OnNavigateRight = true;
                }
                if (!listening_InterfaceInput_OnNavigateLeft)
                {
                    InterfaceInput.OnNavigateLeft += NavigateLeft;
                    listening_InterfaceInput_OnNavigateLeft = true;
                }

                // Substate bindings come after the general ones and use whatever Substate holds at
                // this moment.
                SetInput(Substate, true);
            }
            else
            {
                if (listening_InterfaceInput_OnActionPrimary)
                {
                    InterfaceInput.OnActionPrimary -= ActionPrimary;
                    listening_InterfaceInput_OnActionPrimary = false;
                }
                if (listening_InterfaceInput_OnActionMain)
                {
                    InterfaceInput.OnActionMain -= ActionMain;
                    listening_InterfaceInput_OnActionMain = false;
                }
                if (listening_InterfaceInput_OnActionLeft)
                {
                    InterfaceInput.OnActionLeft -= ActionLeft;
                    listening_InterfaceInput_OnActionLeft = false;
                }
                if (listening_InterfaceInput_OnActionRight)
                {
                    InterfaceInput.OnActionRight -= ActionRight;
                    listening_InterfaceInput_OnActionRight = false;
                }

                if (listening_InterfaceInput_OnNavigateUp)
                {
                    InterfaceInput.OnNavigateUp -= NavigateUp;
                    listening_InterfaceInput_OnNavigateUp = false;
                }
                if (listening_InterfaceInput_OnNavigateDown)
                {
                    InterfaceInput.OnNavigateDown -= NavigateDown;
                    listening_InterfaceInput_OnNavigateDown = false;
                }
                if (listening_InterfaceInput_OnNavigateRight)
                {
                    InterfaceInput.OnNavigateRight -= NavigateRight;
                    listening_InterfaceInput_OnNavigateRight = false;
                }
                if (listening_InterfaceInput_OnNavigateLeft)
                {
                    InterfaceInput.OnNavigateLeft -= NavigateLeft;
                    listening_InterfaceInput_OnNavigateLeft = false;
                }

                // Mirrors the enable branch. This removes the bindings of the current substate,
                // which are the ones SetMenuSubstate last bound.
                SetInput(Substate, false);
            }
        }

        /// <summary>
        /// Every one of the fourteen listed substates binds the same pair: EquipNext to
        /// OnActionNext and EquipPrevious to OnActionPrevious. A value matching none of the cases
        /// binds and unbinds nothing. Because all cases share the same two flags, turning off any
        /// listed substate removes the pair, whichever listed substate added it.
        /// </summary>
        public void SetInput(Substate substate, bool state)
        {
            switch (substate)
            {
                case Substate.EMPTY:
                    if(state)
                    {
                        if (!listening_InterfaceInput_OnActionNext)
                        {
                            InterfaceInput.OnActionNext += EquipNext;
                            listening_InterfaceInput_OnActionNext = true;
                        }            
                        
                        if (!listening_InterfaceInput_OnActionPrevious)
                        {
                            InterfaceInput.OnActionPrevious += EquipPrevious;
                            listening_InterfaceInput_OnActionPrevious = true;
                        }
                    }
                    else
                    {
                        if (listening_InterfaceInput_OnActionNext)
                        {
                            InterfaceInput.OnActionNext -= EquipNext;
                            listening_InterfaceInput_OnActionNext = false;
                        }           
                        if (listening_InterfaceInput_OnActionPrevious)
                        {
                            InterfaceInput.OnActionPrevious -= EquipPrevious;
                            listening_InterfaceInput_OnActionPrevious = false;
                        }
                    }
                    break;

                case Substate.TOOL_LASER:
                    if(state)
                    {
                        if (!listening_InterfaceInput_OnActionNext)
                        {
                            InterfaceInput.OnActionNext += EquipNext;
                            listening_InterfaceInput_OnActionNext = true;
                        }            
                        
                        if (!listening_InterfaceInput_OnActionPrevious)
                        {
                            InterfaceInput.OnActionPrevious += EquipPrevious;
                            listening_InterfaceInput_OnActionPrevious = true;
                        }
                    }
                    else
                    {
                        if (listening_InterfaceInput_OnActionNext)
                        {
                            InterfaceInput.OnActionNext -= EquipNext;
                            listening_InterfaceInput_OnActionNext = false;
                        }           
                        if (listening_InterfaceInput_OnActionPrevious)
                        {
                            InterfaceInput.OnActionPrevious -= EquipPrevious;
                            listening_InterfaceInput_OnActionPrevious = false;
                        }
                    }
                    break;

                case Substate.TOOL_LASER_ROAD:
                    if(state)
                    {
                        if (!listening_InterfaceInput_OnActionNext)
                        {
                            InterfaceInput.OnActionNext += EquipNext;
                            listening_InterfaceInput_OnActionNext = true;
                        }            
                        
                        if (!listening_InterfaceInput_OnActionPrevious)
                        {
                            InterfaceInput.OnActionPrevious += EquipPrevious;
                            listening_InterfaceInput_OnActionPrevious = true;
                        }
                    }
                    else
                    {
                        if (listening_InterfaceInput_OnActionNext)
                        {
                            InterfaceInput.OnActionNext -= EquipNext;
                            listening_InterfaceInput_OnActionNext = false;
                        }           
                        if (listening_InterfaceInput_OnActionPrevious)
                        {
                            InterfaceInput.OnActionPrevious -= EquipPrevious;
                            listening_InterfaceInput_OnActionPrevious = false;
                        }
                    }
                    break;

                case Substate.TOOL_LASER_SIDEWALK:
                    if(state)
                    {
                        if (!listening_InterfaceInput_OnActionNext)
                        {
                            InterfaceInput.OnActionNext += EquipNext;
                            listening_InterfaceInput_OnActionNext = true;
                        }            
                        
                        if (!listening_InterfaceInput_OnActionPrevious)
                        {
                            InterfaceInput.OnActionPrevious += EquipPrevious;
                            listening_InterfaceInput_OnActionPrevious = true;
                        }
                    }
                    else
                    {
                        if (listening_InterfaceInput_OnActionNext)
                        {
                            InterfaceInput.OnActionNext -= EquipNext;
                            listening_InterfaceInput_OnActionNext = false;
                        }           
                        if (listening_InterfaceInput_OnActionPrevious)
                        {
                            InterfaceInput.OnActionPrevious -= EquipPrevious;
                            listening_InterfaceInput_OnActionPrevious = false;
                        }
                    }
                    break;

                case Substate.TOOL_LASER_DESIGN:
                    if(state)
                    {
                        if (!listening_InterfaceInput_OnActionNext)
                        {
                            InterfaceInput.OnActionNext += EquipNext;
                            listening_InterfaceInput_OnActionNext = true;
                        }            
                        
                        if (!listening_InterfaceInput_OnActionPrevious)
                        {
                            InterfaceInput.OnActionPrevious += EquipPrevious;
                            listening_InterfaceInput_OnActionPrevious = true;
                        }
                    }
                    else
                    {
                        if (listening_InterfaceInput_OnActionNext)
                        {
                            InterfaceInput.OnActionNext -= EquipNext;
                            listening_InterfaceInput_OnActionNext = false;
                        }           
                        if (listening_InterfaceInput_OnActionPrevious)
                        {
                            InterfaceInput.OnActionPrevious -= EquipPrevious;
                            listening_InterfaceInput_OnActionPrevious = false;
                        }
                    }
                    break;

                case Substate.TOOL_LASER_BLUEPRINT:
                    if(state)
                    {
                        if (!listening_InterfaceInput_OnActionNext)
                        {
                            InterfaceInput.OnActionNext += EquipNext;
                            listening_InterfaceInput_OnActionNext = true;
                        }            
                        
                        if (!listening_InterfaceInput_OnActionPrevious)
                        {
                            InterfaceInput.OnActionPrevious += EquipPrevious;
                            listening_InterfaceInput_OnActionPrevious = true;
                        }
                    }
                    else
                    {
                        if (listening_InterfaceInput_OnActionNext)
                        {
                            InterfaceInput.OnActionNext -= EquipNext;
                            listening_InterfaceInput_OnActionNext = false;
                        }           
                        if (listening_InterfaceInput_OnActionPrevious)
                        {
                            InterfaceInput.OnActionPrevious -= EquipPrevious;
                            listening_InterfaceInput_OnActionPrevious = false;
                        }
                    }
                    break;

                case Substate.TOOL_PICKAXE:
                    if(state)
                    {
                        if (!listening_InterfaceInput_OnActionNext)
                        {
                            InterfaceInput.OnActionNext += EquipNext;
                            listening_InterfaceInput_OnActionNext = true;
                        }            
                        
                        if (!listening_InterfaceInput_OnActionPrevious)
                        {
                            InterfaceInput.OnActionPrevious += EquipPrevious;
                            listening_InterfaceInput_OnActionPrevious = true;
                        }
                    }
                    else
                    {
                        if (listening_InterfaceInput_OnActionNext)
                        {
                            InterfaceInput.OnActionNext -= EquipNext;
                            listening_InterfaceInput_OnActionNext = false;
                        }           
                        if (listening_InterfaceInput_OnActionPrevious)
                        {
                            InterfaceInput.OnActionPrevious -= EquipPrevious;
                            listening_InterfaceInput_OnActionPrevious = false;
                        }
                    }
                    break;

                case Substate.TOOL_DECORATE:
                    if(state)
                    {
                         if (!listening_InterfaceInput_OnActionNext)
                        {
                            InterfaceInput.OnActionNext += EquipNext;
                            listening_InterfaceInput_OnActionNext = true;
                        }            
                        
                        if (!listening_InterfaceInput_OnActionPrevious)
                        {
                            InterfaceInput.OnActionPrevious += EquipPrevious;
                            listening_InterfaceInput_OnActionPrevious = true;
                        }
                    }
                    else
                    {
                        if (listening_InterfaceInput_OnActionNext)
                        {
                            InterfaceInput.OnActionNext -= EquipNext;
                            listening_InterfaceInput_OnActionNext = false;
                        }           
                        if (listening_InterfaceInput_OnActionPrevious)
                        {
                            InterfaceInput.OnActionPrevious -= EquipPrevious;
                            listening_InterfaceInput_OnActionPrevious = false;
                        }
                    }
                    break;

                // The pair is bound here too, but EquipNext and EquipPrevious reject input while
                // the substate is TOOL_DECORATE_ACTIVE, so cycling equipment is blocked during a
                // decorate preview.
                case Substate.TOOL_DECORATE_ACTIVE:
                     if(state)
                    {
                         if (!listening_InterfaceInput_OnActionNext)
                        {
                            InterfaceInput.OnActionNext += EquipNext;
                            listening_InterfaceInput_OnActionNext = true;
                        }            
                        
                        if (!listening_InterfaceInput_OnActionPrevious)
                        {
                            InterfaceInput.OnActionPrevious += EquipPrevious;
                            listening_InterfaceInput_OnActionPrevious = true;
                        }
                    }
                    else
                    {
                        if (listening_InterfaceInput_OnActionNext)
                        {
                            InterfaceInput.OnActionNext -= EquipNext;
                            listening_InterfaceInput_OnActionNext = false;
                        }           
                        if (listening_InterfaceInput_OnActionPrevious)
                        {
                            InterfaceInput.OnActionPrevious -= EquipPrevious;
                            listening_InterfaceInput_OnActionPrevious = false;
                        }
                    }
                    break;

                case Substate.TOOL_HAMMER:
                    if(state)
                    {
                        if (!listening_InterfaceInput_OnActionNext)
                        {
                            InterfaceInput.OnActionNext += EquipNext;
                            listening_InterfaceInput_OnActionNext = true;
                        }            
                        
                        if (!listening_InterfaceInput_OnActionPrevious)
                        {
                            InterfaceInput.OnActionPrevious += EquipPrevious;
                            listening_InterfaceInput_OnActionPrevious = true;
                        }
                    }
                    else
                    {
                        if (listening_InterfaceInput_OnActionNext)
                        {
                            InterfaceInput.OnActionNext -= EquipNext;
                            listening_InterfaceInput_OnActionNext = false;
                        }           
                        if (listening_InterfaceInput_OnActionPrevious)
                        {
                            InterfaceInput.OnActionPrevious -= EquipPrevious;
                            listening_InterfaceInput_OnActionPrevious = false;
                        }
                    }
                    break;

                case Substate.TOOL_TRAILER:
                    if(state)
                    {
                        if (!listening_InterfaceInput_OnActionNext)
                        {
                            InterfaceInput.OnActionNext += EquipNext;
                            listening_InterfaceInput_OnActionNext = true;
                        }            
                        
                        if (!listening_InterfaceInput_OnActionPrevious)
                        {
                            InterfaceInput.OnActionPrevious += EquipPrevious;
                            listening_InterfaceInput_OnActionPrevious = true;
                        }
                    }
                    else
                    {
                        if (listening_InterfaceInput_OnActionNext)
                        {
                            InterfaceInput.OnActionNext -= EquipNext;
                            listening_InterfaceInput_OnActionNext = false;
                        }           
                        if (listening_InterfaceInput_OnActionPrevious)
                        {
                            InterfaceInput.OnActionPrevious -= EquipPrevious;
                            listening_InterfaceInput_OnActionPrevious = false;
                        }
                    }
                    break;

                case Substate.TOOL_SHOVEL:
                    if(state)
                    {
                        if (!listening_InterfaceInput_OnActionNext)
                        {
                            InterfaceInput.OnActionNext += EquipNext;
                            listening_InterfaceInput_OnActionNext = true;
                        }            
                        
                        if (!listening_InterfaceInput_OnActionPrevious)
                        {
                            InterfaceInput.OnActionPrevious += EquipPrevious;
                            listening_InterfaceInput_OnActionPrevious = true;
                        }
                    }
                    else
                    {
                        if (listening_InterfaceInput_OnActionNext)
                        {
                            InterfaceInput.OnActionNext -= EquipNext;
                            listening_InterfaceInput_OnActionNext = false;
                        }           
                        if (listening_InterfaceInput_OnActionPrevious)
                        {
                            InterfaceInput.OnActionPrevious -= EquipPrevious;
                            listening_InterfaceInput_OnActionPrevious = false;
                        }
                    }
                    break;

                case Substate.TOOL_RADIO:
                    if(state)
                    {
                        if (!listening_InterfaceInput_OnActionNext)
                        {
                            InterfaceInput.OnActionNext += EquipNext;
                            listening_InterfaceInput_OnActionNext = true;
                        }            
                        
                        if (!listening_InterfaceInput_OnActionPrevious)
                        {
                            InterfaceInput.OnActionPrevious += EquipPrevious;
                            listening_InterfaceInput_OnActionPrevious = true;
                        }
                    }
                    else
                    {
                        if (listening_InterfaceInput_OnActionNext)
                        {
                            InterfaceInput.OnActionNext -= EquipNext;
                            listening_InterfaceInput_OnActionNext = false;
                        }           
                        if (listening_InterfaceInput_OnActionPrevious)
                        {
                            InterfaceInput.OnActionPrevious -= EquipPrevious;
                            listening_InterfaceInput_OnActionPrevious = false;
                        }
                    }
                    break;

                case Substate.TOOL_AXE:
                    if(state)
                    {
                        if (!listening_InterfaceInput_OnActionNext)
                        {
                            InterfaceInput.OnActionNext += EquipNext;
                            listening_InterfaceInput_OnActionNext = true;
                        }            
                        
                        if (!listening_InterfaceInput_OnActionPrevious)
                        {
                            InterfaceInput.OnActionPrevious += EquipPrevious;
                            listening_InterfaceInput_OnActionPrevious = true;
                        }
                    }
                    else
                    {
                        if (listening_InterfaceInput_OnActionNext)
                        {
                            InterfaceInput.OnActionNext -= EquipNext;
                            listening_InterfaceInput_OnActionNext = false;
                        }           
                        if (listening_InterfaceInput_OnActionPrevious)
                        {
                            InterfaceInput.OnActionPrevious -= EquipPrevious;
                            listening_InterfaceInput_OnActionPrevious = false;
                        }
                    }
                    break;
                
             }
           
        }
        
        /// <summary>
        /// Primary action. The player's interaction point, when set, takes the press instead of the
        /// interface's default handling in the base class.
        /// </summary>
        public override void ActionPrimary(bool state)
        {
            // Ignores the press while the action bar is animating in or out, so it cannot act on a
            // bar in transition.
            if((ActionBar.IsHiding || ActionBar.IsDisplaying))
            {
                return;
            }

            // Only one of the two paths runs. With an interaction point in range,
            // base.ActionPrimary is skipped entirely.
            if(Player.Player.Instance.InteractionPoint != null)
            {
                Player.Player.Instance.InteractionPoint.Action();
            }
            else
            {
                base.ActionPrimary(state);
            }
        }
        
        /// <summary>
        /// Left, right and main actions go straight to the action bar; a press is dropped while no
        /// bar is assigned.
        /// </summary>
        public override void ActionLeft(bool state)
        {
            if(ActionBar != null)
            {
                ActionBar.ActionLeft(state);
            }
        }

        public override void ActionRight(bool state)
        {            
            if(ActionBar != null)
            {
                ActionBar.ActionRight(state);
            }
        }

        public override void ActionMain(bool state)
        {            
            if(ActionBar != null)
            {
                ActionBar.ActionMain(state);
            }
        }

        /// <summary>
        /// Handles a selection from the item menu. A non-null item enters the decorate preview
        /// substate, and null (also sent by CancelItem) returns to plain TOOL_DECORATE. Both use
        /// the overload that populates the bar with state true.
        /// </summary>
        public void OnSelectItem(Items.Data data)
        {
            if (data != null)
            {
                // Switching only when the substate differs avoids rebinding input and repopulating
                // the bar when the same mode is selected again.
                if (Substate != Substate.TOOL_DECORATE_ACTIVE)
                {
                    SetMenuSubstate(Substate.TOOL_DECORATE_ACTIVE, true);
                }
            }
            else
            {
                if (Substate != Substate.TOOL_DECORATE)
                {
                    SetMenuSubstate(Substate.TOOL_DECORATE, true);
                }
            }

            // Runs for both outcomes, including when the substate was already correct, so the
            // controller map is refreshed on every selection.
            InputControl.Instance.SetControllerMap();
        }

        /// <summary>
        /// Handles a blueprint pick from the blueprint menu. A null pick is ignored and leaves the
        /// substate and laser untouched.
        /// </summary>
        public void OnSelectBlueprint(Blueprint.Data data)
        {
            if(data != null)
            {
                // Remembers the chosen blueprint in the shared data manager and clears the
                // interface's Target before the mode switch.
                Data.DataManager.LatestBlueprint = data;
                Target = null;

                // Uses the Substate-only overload, which populates the bar with state false, then
                // turns the player's laser on.
                SetMenuSubstate(Substate.TOOL_LASER_BLUEPRINT);
                UseLaser(true);
            }
        }

        /// <summary>
        /// Every SetMenuSubstate overload follows the same order: unbind the old substate, store
        /// the new one, bind it, populate the bar. They differ only in the state and index passed
        /// to Populate. This one passes state true and index -1.
        /// </summary>
        public override void SetMenuSubstate(int substate)
        {
            if(ActionBar != null)
            {
                // Unbinding must read Substate before it is overwritten, because
                // SetInput(Substate, false) picks its case from the value passed in. Reversing the
                // order would leave the old substate's handlers bound.
                SetInput(Substate, false);
                // The int is cast without a range check. Any int converts to the enum, and a value
                // outside the listed cases simply binds no next/previous handlers.
                Substate = (Substate)substate;
                SetInput(Substate, true);
            
                // Populate receives the new substate, not the field, so the bar and the stored
                // substate agree.
                ActionBar.Populate((Substate)substate, true, -1);
            }
        }

        /// <summary>
        /// Same sequence as above, with the caller's state forwarded to Populate and index -1.
        /// </summary>
        public override void SetMenuSubstate(int substate, bool state)
        {
            if(ActionBar != null)
            {
                SetInput(Substate, false);
                Substate = (Substate)substate;
                SetInput(Substate, true);

                ActionBar.Populate((Substate)substate, state, -1);
            }
        }

        /// <summary>
        /// Same sequence, populating with state false and index -1. OnSelectBlueprint uses this
        /// overload.
        /// </summary>
        public override void SetMenuSubstate(Substate substate)
        {
            if(ActionBar != null)
            {
                SetInput(Substate, false);
                Substate = substate;
                SetInput(Substate, true);

                ActionBar.Populate(substate, false, -1);
            }
        }

        /// <summary>
        /// Same sequence with state false, and the caller's index passed on to Populate instead of
        /// -1.
        /// </summary>
        public override void SetMenuSubstate(Substate substate, int index)
        {
            if(ActionBar != null)
            {
                SetInput(Substate, false);
                Substate = substate;
                SetInput(Substate, true);
                
                ActionBar.Populate(substate, false, index);
            }
        }

        /// <summary>
        /// Same sequence with the caller's state and index -1. OnSelectItem uses this overload.
        /// </summary>
        public override void SetMenuSubstate(Substate substate, bool state)
        {
            if(ActionBar != null)
            {
                SetInput(Substate, false);
                Substate = substate;
                SetInput(Substate, true);

                ActionBar.Populate(substate, state, -1);
            }
        }

        /// <summary>
        /// Switches the interface to the inventory state, passing false as the second argument.
        /// </summary>
        public void Inventory()
        {
            UserInterface.Instance.SetState(InterfaceState.INVENTORY, false);
        }


        /// <summary>
        /// Cycles to the next piece of equipment. Three conditions must all hold: the UI manager
        /// allows input, the player allows control, and no decorate preview is active. The state
        /// argument is only logged and does not change the outcome.
        /// </summary>
        public void EquipNext(bool state)
        {
            if(UIManager.instance.AllowInput() && Player.Player.Instance.AllowControl &&  Substate != Substate.TOOL_DECORATE_ACTIVE)
            {
                Debug.Log(string.Format("EquipNext: {0}, {1}", state, Substate));
                Player.Player.Instance.Equipment.EquipNext();
            }
        }

        /// <summary>
        /// Mirror of EquipNext for the previous piece, with the same three gates.
        /// </summary>
        public void EquipPrevious(bool state)
        {
            if(UIManager.instance.AllowInput() && Player.Player.Instance.AllowControl && Substate != Substate.TOOL_DECORATE_ACTIVE)
            {
                Debug.Log(string.Format("EquipPrevious: {0}, {1}", state, Substate));
                Player.Player.Instance.Equipment.EquipPrevious();
            }
        }

        /// <summary>
        /// Equips EquipmentType.EMPTY with index -1, and only while the player allows control.
        /// </summary>
        public void Unequip()
        {
            if(Player.Player.Instance.AllowControl)
            {
                Player.Player.Instance.Equipment.Equip(EquipmentType.EMPTY, -1);
            }
        }

        /// <summary>
        /// Forwards the on/off state to the player's laser with no control check. OnSelectBlueprint
        /// calls it with true.
        /// </summary>
        public void UseLaser(bool state)
        {
            Player.Player.Instance.UseLaser(state);
        }

        /// <summary>
        /// Plays the hammer use, then removes the item currently targeted by the city's item
        /// control after 1.2 seconds. The target is read when StartCoroutine is called, so a target
        /// change during the wait does not redirect the removal.
        /// </summary>
        public void UseHammer()
        {
            if(Player.Player.Instance.AllowControl)
            {
                Player.Player.Instance.UseHammer();
                StartCoroutine(RemoveDelay(1.2f, City.CityControl.Instance.ItemControl.Target));
            }
        }

         /// <summary>
         /// Same as UseHammer for structures. After 1.2 seconds it demolishes the structure the
         /// structure control targeted at the moment of the call.
         /// </summary>
         public void UseHammer_Structure()
        {
            if(Player.Player.Instance.AllowControl)
            {
                Player.Player.Instance.UseHammer_Structure();
                StartCoroutine(RemoveDelay(1.2f, City.CityControl.Instance.StructureControl.Target));
            }
        }

        /// <summary>
        /// Axe use. It removes the targeted item after 0.5 seconds, the shortest delay of the tools
        /// here.
        /// </summary>
        public void UseAxe()
        {
            if(Player.Player.Instance.AllowControl)
            {
                Player.Player.Instance.UseAxe();
                StartCoroutine(RemoveDelay(.5f, City.CityControl.Instance.ItemControl.Target));
            }
        }

        /// <summary>
        /// Pickaxe use. It removes the targeted item after 1.75 seconds.
        /// </summary>
        public void UsePickaxe()
        {
            if(Player.Player.Instance.AllowControl)
            {
                Player.Player.Instance.UsePickaxe();
                StartCoroutine(RemoveDelay(1.75f, City.CityControl.Instance.ItemControl.Target));
            }
        }

        /// <summary>
        /// Removes an item after a delay measured in seconds. It runs as a coroutine on this
        /// component, so the wait uses Unity's scaled game time.
        /// </summary>
        System.Collections.IEnumerator RemoveDelay(float delay, Items.Item target)
        {
            // With no target there is nothing to remove, so the coroutine ends without waiting.
            if(target == null)
            {
                yield break;
            }

            yield return new WaitForSeconds(delay);

            // The target is checked again after the wait, so one that now compares equal to null
            // is not passed to Remove.
            if(target != null)
            {
                // Removes the item through the city's item control, passing false for both flags.
                City.CityControl.Instance.ItemControl.Remove(target, false, false);
            }
        }

        /// <summary>
        /// Structure version of RemoveDelay. It has the same null checks before and after the wait,
        /// but demolishes through the structure control instead of removing.
        /// </summary>
        System.Collections.IEnumerator RemoveDelay(float delay, Brivenex.City.Structure.Structure target)
        {
            if(target == null)
            {
                yield break;
            }

            yield return new WaitForSeconds(delay);

            if(target != null)
            {
                City.CityControl.Instance.StructureControl.Demolish(target);
            }
        }

        /// <summary>
        /// Forwards to the player's jackhammer use with no control gate and no delayed removal.
        /// </summary>
        public void UseJackhammer()
        {
            Player.Player.Instance.UseJackhammer();
        }

        /// <summary>
        /// The TOOL_DECORATE_ACTIVE bar works the decorate tool's preview. Cancel drops the pick
        /// and goes back to TOOL_DECORATE.
        /// </summary>
        public void PlaceItem()
        {
            if (DecorateTool != null)
            {
                DecorateTool.Place();
            }
        }

        /// <summary>
        /// Cancels the decorate preview if a decorate tool is equipped. It then always falls back
        /// to TOOL_DECORATE through OnSelectItem(null), which also refreshes the controller map.
        /// </summary>
        public void CancelItem()
        {
            if (DecorateTool != null)
            {
                DecorateTool.Cancel();
            }
            OnSelectItem(null);
        }

        /// <summary>
        /// Rotates the previewed item by the given degrees. Nothing happens unless the equipped
        /// tool is a decorate tool.
        /// </summary>
        public void RotateItem(float degrees)
        {
            if (DecorateTool != null)
            {
                DecorateTool.Rotate(degrees);
            }
        }

        /// <summary>
        /// Scales the previewed item by the given amount, under the same condition as RotateItem.
        /// </summary>
        public void ScaleItem(float amount)
        {
            if (DecorateTool != null)
            {
                DecorateTool.Scale(amount);
            }
        }

        /// <summary>
        /// The as-cast yields null when the equipped tool is some other type or there is none. The
        /// decorate methods above rely on this null to do nothing outside decorate mode.
        /// </summary>
        private Brivenex.Equipment.Decorate.DecorateTool DecorateTool
        {
            get
            {
                return Player.Player.Instance.Equipment.Tool as Brivenex.Equipment.Decorate.DecorateTool;
            }
        }

        /// <summary>
        /// Moves the player to the trailer's exterior entry point. It runs only while control is
        /// allowed and a trailer exists.
        /// </summary>
        public void TeleportTo_Trailer()
        {
            if(Player.Player.Instance.AllowControl && City.CityControl.Instance.Vehicles.Trailer != null)
            {
                Player.Player.Instance.Teleport(City.CityControl.Instance.Vehicles.Trailer.PointExterior_Entry);
            }
        }

        public void Summon_Trailer()
        {
            if(Player.Player.Instance.AllowControl)
            {
                // Aims for a spot 10 units straight ahead of the player. For example, with the
                // player at x = 0 facing +x, x is 10; a raw x of 3.3 becomes Round(6.6) / 2 = 3.5,
                // and 3.2 becomes Round(6.4) / 2 = 3.0.
                Vector3 position = Player.Player.Instance.transform.position + (Player.Player.Instance.transform.forward * 10f);

                // Round to nearest .5
                position.x = Mathf.Round(position.x * 2) / 2 ;
                // Height snaps to a whole unit rather than a half unit.
                position.y = Mathf.Round(position.y);
                position.z = Mathf.Round(position.z * 2) / 2 ;

                // Faces the trailer opposite the player's heading, snapped to a multiple of 90
                // degrees. Yaw 30 gives Round(210 / 90) * 90 = 180, and yaw 100 gives Round(280 /
                // 90) * 90 = 270.
                Quaternion rotation = Quaternion.Euler(0f, Mathf.Round((Player.Player.Instance.transform.eulerAngles.y + 180f) / 90f) * 90f, 0f);

                // With no trailer yet, one has to be spawned and then placed, which takes a
                // coroutine; an existing trailer is placed directly.
                if(City.CityControl.Instance.Vehicles.Trailer == null)
                {
                    StartCoroutine(DoSummon_Trailer(position, rotation));
                }
                else
                {
                    City.CityControl.Instance.Vehicles.Trailer.Spawn_Trailer(position, rotation);
                }
            }
        }

        /// <summary>
        /// Asks the vehicle controller to spawn a trailer, then waits for it to appear before
        /// placing it at the same snapped position and rotation.
        /// </summary>
        System.Collections.IEnumerator DoSummon_Trailer(Vector3 position, Quaternion rotation)
        {   
            City.CityControl.Instance.Vehicles.Spawn_Trailer(position, rotation);

            // Yields one frame at a time until the vehicle controller reports a trailer, so the
            // placement call below never runs on a null trailer.
            while(City.CityControl.Instance.Vehicles.Trailer == null)
            {
                yield return null;
            }

            // Places the new trailer with the same call that Summon_Trailer uses for an existing
            // one, so both paths end in the same position and rotation.
            City.CityControl.Instance.Vehicles.Trailer.Spawn_Trailer(position, rotation);
        }
    }
}
