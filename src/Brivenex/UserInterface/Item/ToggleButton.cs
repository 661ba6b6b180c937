/*
 * Drives a UIStateToggleBtn through normal, over and active looks for each of its toggle states.
 * Pointer events arriving at Interaction call Action and SetControlState. SetControlState chooses
 * an animation from the transition between the stored ControlState and the requested one, shows
 * the sprite frame for that look, and only then stores the new state. While the control is turned
 * off, any requested state is replaced by DISABLED.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

namespace Brivenex.UserInterface.Item
{
  [RequireComponent(typeof(UIStateToggleBtn))]
  public class ToggleButton : Item 
  {
    [DoNotSerialize]
    public UIButton.CONTROL_STATE ControlState {
      get {
        return m_ControlState;
      }
      set {
        m_ControlState = value;
      }
    }

    [DoNotSerialize]
    public int NumberOfStates {
      get {
        return m_NumberOfStates;
      }
      set {
        m_NumberOfStates = value;
      }
    }

    [DoNotSerialize]
    public int ToggleState {
      get {
        return m_ToggleState;
      }
      set {
        m_ToggleState = value;
      }
    }

    //
    // Variables
    //
    private UIStateToggleBtn m_InterfaceObject;
    private UIButton.CONTROL_STATE m_ControlState;
    /// <summary>
    /// Chooses which group of three sprite frames is shown; see SetControlState.
    /// </summary>
    [SerializeField]
    private int m_ToggleState;
    [SerializeField]
    private int m_NumberOfStates = 2;

    //
    // Data Access Functions
    //
    public UIStateToggleBtn InterfaceObject {
      get {
        return m_InterfaceObject ?? (m_InterfaceObject = gameObject.GetComponent( typeof( UIStateToggleBtn ) ) as UIStateToggleBtn);
      }
    }

    //
    // Unity Functions
    //
    void Start()
    {
      Initialize();
    }

    void Initialize()
    {
      if( InterfaceObject != null )
      {
        InterfaceObject.AddInputDelegate( Interaction );
      }
    }

    public override void Selected()
    {
      base.Selected();
      
      // After the base selection, the look follows targeting: OVER when Targetted, otherwise
      // NORMAL.
      if( Targetted )
      {
        SetControlState( UIButton.CONTROL_STATE.OVER );
      }
      else
      { 
        SetControlState( UIButton.CONTROL_STATE.NORMAL );
      }
    }

    public override void OnTarget()
    {
      // OVER only when this item is targetted while the interface's target is another item; every
      // other case gives NORMAL.
      if( Targetted && Interface.Target != this )
      {
        SetControlState( UIButton.CONTROL_STATE.OVER );
      }
      else
      {
        SetControlState( UIButton.CONTROL_STATE.NORMAL );
      }
    }

    //
    // Interaction
    //
    public override void Interaction( ref POINTER_INFO pointer )
    {      
      // If an unknown input is specified then return
      switch( pointer.evt )
      {
        case POINTER_INFO.INPUT_EVENT.MOVE:
          if (ControlState == UIButton.CONTROL_STATE.NORMAL && Interface != null) {
            Interface.Select (this);
          }

          SetControlState (UIButton.CONTROL_STATE.OVER);
          break;
          
        case POINTER_INFO.INPUT_EVENT.PRESS:
        case POINTER_INFO.INPUT_EVENT.DRAG:
          // The stored ControlState makes Action(true) fire once per press, even when DRAG events
          // repeat.
          if (ControlState != UIButton.CONTROL_STATE.ACTIVE) {
            Action (true);
          }

          SetControlState (UIButton.CONTROL_STATE.ACTIVE);
          break;
          
        case POINTER_INFO.INPUT_EVENT.RELEASE:
        case POINTER_INFO.INPUT_EVENT.TAP:
          if (ControlState == UIButton.CONTROL_STATE.ACTIVE) {
            Action (false);
          }

          SetControlState (UIButton.CONTROL_STATE.OVER);
          break;
        
        case POINTER_INFO.INPUT_EVENT.MOVE_OFF:
        // Leaving the button only resets the look; unlike RELEASE and TAP, this case does not call
        // Action(false).
        case POINTER_INFO.INPUT_EVENT.RELEASE_OFF:
          SetControlState(UIButton.CONTROL_STATE.NORMAL);
          break;
          
        default:break;
      }
    }

    //
    // Control State
    //
    public override void SetControlState( UIButton.CONTROL_STATE state )
    {
      // Any requested state becomes DISABLED while the control is off, so callers need not check
      // this first.
      if( !InterfaceObject.controlIsEnabled ) {
        state = UIButton.CONTROL_STATE.DISABLED;
      }

      base.SetControlState( state );

      // Switch between states and set the current animation as indicated
      switch( state )
      {
        case UIButton.CONTROL_STATE.NORMAL: 
          if (ControlState == UIButton.CONTROL_STATE.ACTIVE) {
            OnNormal( "UIButton_Up" );
          } else {
            OnNormal( string.Empty );
          }

          // Frames are laid out three per toggle state, in the order normal, over, active.
          // Example: ToggleState 1 shows frame 3 here, frame 4 for OVER and frame 5 for ACTIVE.
          InterfaceObject.SetState(ToggleState * 3);
          break;

        case UIButton.CONTROL_STATE.OVER: 
          if (ControlState == UIButton.CONTROL_STATE.NORMAL) {
            OnOver( "UIButton_Over" );
          } else if (ControlState == UIButton.CONTROL_STATE.ACTIVE) {
            OnOver( "UIButton_Up" );
          } else {
            OnOver( string.Empty );
          }

          InterfaceObject.SetState(ToggleState * 3 + 1);
          break;
          
        case UIButton.CONTROL_STATE.ACTIVE: 
          if (ControlState == UIButton.CONTROL_STATE.NORMAL || ControlState == UIButton.CONTROL_STATE.OVER) {
            OnActive( "UIButton_Down" );
          } else {
            OnActive( string.Empty );
          }

          InterfaceObject.SetState(ToggleState * 3 + 2);
          break;
        
        // DISABLED sets no frame and plays no animation here.
        case UIButton.CONTROL_STATE.DISABLED: 
          break;

        default:
          
          break;
      }

      // Stored last because the cases above compare against the previous state.
      ControlState = state;
    }

    public override void SetControl( bool state )
    {
      InterfaceObject.controlIsEnabled = state;

      if( state ) 
      {
        // Calls the base directly, so ControlState and the toggle frame are left as they were.
        base.SetControlState( UIButton.CONTROL_STATE.NORMAL );
      } 
      else
      {
        base.SetControlState( UIButton.CONTROL_STATE.DISABLED );
      }
    }

    //
    // Copy
    //
    public override void CopyAll( SpriteRoot spriteRoot )
    {
      InterfaceObject.CopyAll( spriteRoot );
      // Frame 0 is the normal look of toggle state 0.
      InterfaceObject.SetState( 0 );
    }

    public override bool Selectable()
    {
      // A disabled toggle button cannot be selected.
      return InterfaceObject.controlIsEnabled;
    }
  }
}
