/*
 * Wraps a UISlider as an interface item, turning its pointer events into selection, action and
 * animated state changes. Start registers Interaction as the slider's input delegate. Each pointer
 * event then calls Action and SetControlState, which choose an animation from the transition
 * between the scroll knob's current state and the requested one before copying the new state onto
 * the knob. The knob's state therefore acts as the previous state and must be updated last.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

namespace Brivenex.UserInterface.Item
{
  [RequireComponent(typeof(UISlider))]
  public class Slider : Item
  {
    //
    // Variables
    //
    private UISlider m_InterfaceObject;
    private UIScrollKnob m_scrollKnob;
    /// <summary>
    /// Step used by the increase and decrease helpers on the slider's 0 to 1 range; 0.05 gives
    /// twenty steps from end to end.
    /// </summary>
    public float _increment = 0.05f;

    //
    // Data Access Functions
    //
    public UISlider InterfaceObject {
      get {
        // Looked up once and cached, so later reads do not call GetComponent again.
        return m_InterfaceObject ?? (m_InterfaceObject = gameObject.GetComponent( typeof( UISlider ) ) as UISlider);
      }
    }

    public UIScrollKnob ScrollKnob {
      get {
        return m_scrollKnob ?? (m_scrollKnob = InterfaceObject.GetKnob());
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

    public override void Action(bool state) {
      // A disabled slider ignores the action entirely. On release the control state is settled
      // first, and the base Action then receives true followed by false.
      if (InterfaceObject.controlIsEnabled) {
        if (state) {
          SetControlState (UIButton.CONTROL_STATE.ACTIVE);
        } else {
          Selected ();

          if (Targetted) {
            SetControlState (UIButton.CONTROL_STATE.OVER);
          } else {
            SetControlState (UIButton.CONTROL_STATE.NORMAL);
          }

          base.Action (true);
        }

        base.Action (state);
      }
    }

    public override void OnTarget()
    {
      if( Targetted && Interface.Target != this )
      {
        Deselect();
      }
    }

    //
    // Interaction
    //
    public override void Interaction( ref POINTER_INFO pointer )
    {
      // Null check
      if (ScrollKnob == null) {
        return;
      }

      // If an unknown input is specified then return
      switch( pointer.evt )
      {
        case POINTER_INFO.INPUT_EVENT.MOVE:
          // Selecting only from NORMAL keeps repeated move events over an already hovered knob
          // from selecting it again.
          if (ScrollKnob.controlState == UIButton.CONTROL_STATE.NORMAL && Interface != null) {
            Interface.Select (this);
          }

          SetControlState (UIButton.CONTROL_STATE.OVER);
          break;
          
        case POINTER_INFO.INPUT_EVENT.PRESS:
        case POINTER_INFO.INPUT_EVENT.DRAG:
          // Action(true) fires once per press, because later DRAG events find the knob ACTIVE.
          // Trace from NORMAL: Action(true) sets ACTIVE and plays UIButton_Down, then the next
          // line finds the knob ACTIVE and plays no animation.
          if (ScrollKnob.controlState != UIButton.CONTROL_STATE.ACTIVE) {
            Action (true);
          }

          SetControlState (UIButton.CONTROL_STATE.ACTIVE);
          break;
          
        case POINTER_INFO.INPUT_EVENT.RELEASE:
        case POINTER_INFO.INPUT_EVENT.TAP:
          if (ScrollKnob.controlState == UIButton.CONTROL_STATE.ACTIVE) {
            Action (false);
          }

          SetControlState (UIButton.CONTROL_STATE.OVER);
          break;
        
        case POINTER_INFO.INPUT_EVENT.MOVE_OFF:
        case POINTER_INFO.INPUT_EVENT.RELEASE_OFF:
          // Leaving while pressed still ends the action with false, so the item is not left active
          // after the pointer slides off.
          if (ScrollKnob.controlState == UIButton.CONTROL_STATE.ACTIVE) {
            Action (false);
          }

          SetControlState (UIButton.CONTROL_STATE.NORMAL);
          break;
          
        default:
          break;
      }
    }

    //
    // Control State
    //
    public override void SetControlState( UIButton.CONTROL_STATE state )
    {
      // Null check
      if (ScrollKnob == null) {
        // Without a knob the base state is not stored either, because this check comes before
        // base.SetControlState.
        return;
      }

      base.SetControlState( state );

      // Switch between states and set the current animation as indicated
      switch( state )
      {
        case UIButton.CONTROL_STATE.NORMAL: 
          // Example: NORMAL requested while the knob is ACTIVE plays UIButton_Up; requested from
          // OVER it plays no animation.
          if (ScrollKnob.controlState == UIButton.CONTROL_STATE.ACTIVE) {
            OnNormal( "UIButton_Up" );
          } else {
            OnNormal( string.Empty );
          }
          break;

        case UIButton.CONTROL_STATE.OVER: 
          if (ScrollKnob.controlState == UIButton.CONTROL_STATE.NORMAL) {
            OnOver( "UIButton_Over" );
          } else if (ScrollKnob.controlState == UIButton.CONTROL_STATE.ACTIVE) {
            OnOver( "UIButton_Up" );
          } else {
            OnOver( string.Empty );
          }
          break;
          
        case UIButton.CONTROL_STATE.ACTIVE: 
          if (ScrollKnob.controlState == UIButton.CONTROL_STATE.NORMAL || ScrollKnob.controlState == UIButton.CONTROL_STATE.OVER) {
            OnActive( "UIButton_Down" );
          } else {
            OnActive( string.Empty );
          }
          break;
        
        case UIButton.CONTROL_STATE.DISABLED: 
          break;

        default:
          
          break;
      }

      // Updated after the switch because the cases above read the knob's old state.
      ScrollKnob.SetControlState( state );
    }

    public override void SetControl( bool state )
    {
      InterfaceObject.controlIsEnabled = state;

      if( state ) 
      {
        // Calls the base directly, so neither the knob nor its animations change here.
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
      InterfaceObject.SetState( 0 );
    }

    public override bool Selectable()
    {
      return InterfaceObject.controlIsEnabled;
    }

    public void SetSliderValue( float value )
    {
      // Example: 1.3 is stored as 1 and -0.2 is stored as 0.
      InterfaceObject.Value = Mathf.Clamp( value, 0.0f, 1.0f );
    }

    public void IncreaseSliderValue()
    {
      float normalisedValue = InterfaceObject.Value;
      // Example: 0.98 plus 0.05 clamps to 1, so repeated increases stop at the top.
      normalisedValue = Mathf.Clamp( normalisedValue + _increment, 0.0f, 1.0f );
      InterfaceObject.Value = normalisedValue;
    }

    public void DecreaseSliderValue()
    {
      float normalisedValue = InterfaceObject.Value;
      normalisedValue = Mathf.Clamp( normalisedValue - _increment, 0.0f, 1.0f );
      InterfaceObject.Value = normalisedValue;
    }
  }
}
