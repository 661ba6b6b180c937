using UnityEngine;

namespace Brivenex.UserInterface.Item
{
  /// <summary>
  /// Base of every menu widget. It wraps the EZ GUI control on the same object, belongs to one
  /// Interface (which holds the targeted item), runs its inspector-wired InputEvents and plays the
  /// button sounds. Subclasses decide how each state looks.
  /// </summary>
  public class Item : MonoBehaviour
  {
    //
    // Variables
    //
    [SerializeField]
    private Interface m_Interface;
    private AutoSpriteControlBase m_Control;
    private bool m_Targetted;

    /// <summary>
    /// Fired on Action (Confirm or a click). LEFT and RIGHT fire on NavigateLeft/Right, e.g. the
    /// Increase_/Decrease_ handlers of an options row; without listeners those move to a neighbour.
    /// </summary>
    [SerializeField]
    private InputEvent m_Action = new InputEvent();
    [SerializeField]
    private InputEvent m_Left = new InputEvent();
    [SerializeField]
    private InputEvent m_Right = new InputEvent();

    [SerializeField]
    private Item m_Up;
    [SerializeField]
    private Item m_Down;
    [SerializeField]
    private Item m_NavigateLeft;
    [SerializeField]
    private Item m_NavigateRight;

    /// <summary>
    /// Labels of this widget; the options screen writes a slider's value into the first one.
    /// </summary>
    public Text.Text[] Text = new Text.Text[0];

    //
    // Data Access Functions
    //
    public Interface Interface {
      get {
        // Found in the parents on first use unless wired in the inspector.
        return m_Interface ?? (m_Interface = GetComponentInParent<Interface>());
      }
      set {
        m_Interface = value;
      }
    }

    /// <summary>
    /// True while this item is its Interface's target: set when it is picked or told OnTarget,
    /// cleared by Deselect.
    /// </summary>
    public bool Targetted {
      get {
        return m_Targetted;
      }
      set {
        m_Targetted = value;
      }
    }

    private AutoSpriteControlBase Control {
      get {
        return m_Control ?? (m_Control = GetComponent<AutoSpriteControlBase>());
      }
    }

    //
    // Actions
    //
    public virtual void Action( bool state )
    {
      Invoke( m_Action, state );
    }

    public virtual void NavigateUp( bool state )
    {
      Navigate( m_Up, state );
    }

    public virtual void NavigateDown( bool state )
    {
      Navigate( m_Down, state );
    }

    public virtual void NavigateLeft( bool state )
    {
      if( !Invoke( m_Left, state ) )
      {
        Navigate( m_NavigateLeft, state );
      }
    }

    public virtual void NavigateRight( bool state )
    {
      if( !Invoke( m_Right, state ) )
      {
        Navigate( m_NavigateRight, state );
      }
    }

    /// <summary>
    /// Returns false when the event has no listeners. A press fires it once and, when it loops,
    /// keeps repeating it until the release.
    /// </summary>
    private bool Invoke( InputEvent inputEvent, bool state )
    {
      if( inputEvent == null || inputEvent.Event == null || inputEvent.Event.GetPersistentEventCount() <= 0 )
      {
        return false;
      }

      if( inputEvent.Invoke( state ) && gameObject.activeInHierarchy )
      {
        StartCoroutine( inputEvent.Invoke() );
      }

      return true;
    }

    private void Navigate( Item neighbour, bool state )
    {
      if( state && neighbour != null && neighbour.Selectable() && Interface != null )
      {
        Interface.Select( neighbour );
      }
    }

    //
    // Targetting
    //

    /// <summary>
    /// Called on the old and the new target after the Interface's target changes.
    /// </summary>
    public virtual void OnTarget()
    {
      Targetted = Interface != null && Interface.Target == this;

      SetControlState( Targetted ? UIButton.CONTROL_STATE.OVER : UIButton.CONTROL_STATE.NORMAL );
    }

    /// <summary>
    /// The item was picked by pointer: it becomes its Interface's target.
    /// </summary>
    public virtual void Selected()
    {
      if( Interface != null && Interface.Target != this )
      {
        Interface.Select( this );
      }

      Targetted = true;
    }

    public void Deselect()
    {
      Targetted = false;
      SetControlState( UIButton.CONTROL_STATE.NORMAL );
    }

    //
    // Interaction
    //

    /// <summary>
    /// Plain button behaviour: hovering targets, a press fires Action(true) and the release
    /// Action(false).
    /// </summary>
    public virtual void Interaction( ref POINTER_INFO pointer )
    {
      switch( pointer.evt )
      {
        case POINTER_INFO.INPUT_EVENT.MOVE:
          if( Interface != null && Interface.Target != this )
          {
            Interface.Select( this );
          }
          SetControlState( UIButton.CONTROL_STATE.OVER );
          break;

        case POINTER_INFO.INPUT_EVENT.PRESS:
          Selected();
          Action( true );
          SetControlState( UIButton.CONTROL_STATE.ACTIVE );
          break;

        case POINTER_INFO.INPUT_EVENT.RELEASE:
        case POINTER_INFO.INPUT_EVENT.TAP:
          Action( false );
          SetControlState( UIButton.CONTROL_STATE.OVER );
          break;

        case POINTER_INFO.INPUT_EVENT.MOVE_OFF:
        case POINTER_INFO.INPUT_EVENT.RELEASE_OFF:
          SetControlState( UIButton.CONTROL_STATE.NORMAL );
          break;

        default:
          break;
      }
    }

    //
    // Control State
    //

    /// <summary>
    /// Shows the state on the wrapped EZ GUI button, if the control is one.
    /// </summary>
    public virtual void SetControlState( UIButton.CONTROL_STATE state )
    {
      UIButton button = Control as UIButton;

      if( button != null )
      {
        button.SetControlState( state );
      }
    }

    public virtual void SetControl( bool state )
    {
      if( Control != null )
      {
        Control.controlIsEnabled = state;
      }

      SetControlState( state ? UIButton.CONTROL_STATE.NORMAL : UIButton.CONTROL_STATE.DISABLED );
    }

    public virtual void CopyAll( SpriteRoot spriteRoot )
    {
      if( Control != null )
      {
        Control.CopyAll( spriteRoot );
      }
    }

    public virtual bool Selectable()
    {
      return gameObject.activeInHierarchy && ( Control == null || Control.controlIsEnabled );
    }

    //
    // Audio
    //

    /// <summary>
    /// A sound plays only for a non-empty name; subclasses call these on every state change.
    /// </summary>
    public virtual void OnNormal( string audio = "" )
    {
      Play( audio );
    }

    public virtual void OnOver( string audio = "" )
    {
      Play( audio );
    }

    public virtual void OnActive( string audio = "" )
    {
      Play( audio );
    }

    private static void Play( string audio )
    {
      if( !string.IsNullOrEmpty( audio ) )
      {
        DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget( audio );
      }
    }
  }
}
