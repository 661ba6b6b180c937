/*
 * Mirrors design-mode input on on-screen items, so each item shows ACTIVE while its event reports
 * true. OnEnable subscribes one handler to each event from DesignInput (move, rotate, zoom) and
 * from InterfaceInput (next and previous, shown on the level items), and OnDisable removes the
 * same ten. Every handler only switches its item between ACTIVE and NORMAL and never calls the
 * item's Action, so these handlers change only the item's appearance.
 */
using UnityEngine;

namespace Brivenex.UserInterface.Item.Listener
{
  public class DesignInputListener : MonoBehaviour
  {
    [SerializeField]
    private Item m_PositionForward;

    [SerializeField]
    private Item m_PositionRight;

    [SerializeField]
    private Item m_PositionBackward;

    [SerializeField]
    private Item m_PositionLeft;

    [SerializeField]
    private Item m_RotateLeft;

    [SerializeField]
    private Item m_RotateRight;

    [SerializeField]
    private Item m_ZoomIn;

    [SerializeField]
    private Item m_ZoomOut;

    [SerializeField]
    private Item m_IncreaseLevel;

    [SerializeField]
    private Item m_DecreaseLevel;

    /// <summary>
    /// Each handler is added once here and removed in OnDisable; an add without its matching
    /// removal would leave the event holding this component, and a later re-enable would make the
    /// handler run twice.
    /// </summary>
    void OnEnable()
    {
      Input.DesignInput.OnMove_FORWARD += PositionForward;
      Input.DesignInput.OnMove_RIGHT += PositionRight;
      Input.DesignInput.OnMove_BACKWARD += PositionBackward;
      Input.DesignInput.OnMove_LEFT += PositionLeft;

      // Rotate and zoom follow the same pattern as movement: one item per event, updated from the
      // bool that the event carries.
      Input.DesignInput.OnRotate_LEFT += RotateLeft;
      Input.DesignInput.OnRotate_RIGHT += RotateRight;

      Input.DesignInput.OnZoom_IN += ZoomIn;
      Input.DesignInput.OnZoom_OUT += ZoomOut;

      // Next and previous come from InterfaceInput rather than DesignInput and are shown on the
      // increase and decrease level items.
      Input.InterfaceInput.OnActionNext += IncreaseLevel;
      Input.InterfaceInput.OnActionPrevious += DecreaseLevel;
    }
    void OnDisable()
    {
      Input.DesignInput.OnMove_FORWARD -= PositionForward;
      Input.DesignInput.OnMove_RIGHT -= PositionRight;
      Input.DesignInput.OnMove_BACKWARD -= PositionBackward;
      Input.DesignInput.OnMove_LEFT -= PositionLeft;

      Input.DesignInput.OnRotate_LEFT -= RotateLeft;
      Input.DesignInput.OnRotate_RIGHT -= RotateRight;

      Input.DesignInput.OnZoom_IN -= ZoomIn;
      Input.DesignInput.OnZoom_OUT -= ZoomOut;

      Input.InterfaceInput.OnActionNext -= IncreaseLevel;
      Input.InterfaceInput.OnActionPrevious -= DecreaseLevel;
    }

    //
    // Design Input Events
    //
        public Brivenex.UserInterface.Item.Item PositionForward_ITEM {
      get {
        return m_PositionForward;
      }
      set {
        m_PositionForward = value;
      }
    }

    /// <summary>
    /// True shows the item as ACTIVE and false returns it to NORMAL; the item's Action is not
    /// called, so nothing beyond the state change happens here.
    /// </summary>
    public void PositionForward( bool state )
    {
      // A null item is skipped, so a scene can leave any of the ten slots unassigned.
      if( PositionForward_ITEM != null )
      {
        PositionForward_ITEM.SetControlState( state ? UIButton.CONTROL_STATE.ACTIVE : UIButton.CONTROL_STATE.NORMAL );
      }
    }

    public Brivenex.UserInterface.Item.Item PositionRight_ITEM {
      get {
        return m_PositionRight;
      }
      set {
        m_PositionRight = value;
      }
    }

    public void PositionRight( bool state )
    {
      if( PositionRight_ITEM != null )
      {
        PositionRight_ITEM.SetControlState( state ? UIButton.CONTROL_STATE.ACTIVE : UIButton.CONTROL_STATE.NORMAL );
      }
    }

    public Brivenex.UserInterface.Item.Item PositionBackward_ITEM {
      get {
        return m_PositionBackward;
      }
      set {
        m_PositionBackward = value;
      }
    }

    public void PositionBackward( bool state )
    {
      if( PositionBackward_ITEM != null )
      {
        PositionBackward_ITEM.SetControlState( state ? UIButton.CONTROL_STATE.ACTIVE : UIButton.CONTROL_STATE.NORMAL );
      }
    }

    public Brivenex.UserInterface.Item.Item PositionLeft_ITEM {
      get {
        return m_PositionLeft;
      }
      set {
        m_PositionLeft = value;
      }
    }

    public void PositionLeft( bool state )
    {
      if( PositionLeft_ITEM != null )
      {
        PositionLeft_ITEM.SetControlState( state ? UIButton.CONTROL_STATE.ACTIVE : UIButton.CONTROL_STATE.NORMAL );
      }
    }

    public Brivenex.UserInterface.Item.Item RotateLeft_ITEM {
      get {
        return m_RotateLeft;
      }
      set {
        m_RotateLeft = value;
      }
    }

    public void RotateLeft( bool state )
    {
      if( RotateLeft_ITEM != null )
      {
        RotateLeft_ITEM.SetControlState( state ? UIButton.CONTROL_STATE.ACTIVE : UIButton.CONTROL_STATE.NORMAL );
      }
    }

    public Brivenex.UserInterface.Item.Item RotateRight_ITEM {
      get {
        return m_RotateRight;
      }
      set {
        m_RotateRight = value;
      }
    }

    public void RotateRight( bool state )
    {
      if( RotateRight_ITEM != null )
      {
        RotateRight_ITEM.SetControlState( state ? UIButton.CONTROL_STATE.ACTIVE : UIButton.CONTROL_STATE.NORMAL );
      }
    }

    public Brivenex.UserInterface.Item.Item ZoomIn_ITEM {
      get {
        return m_ZoomIn;
      }
      set {
        m_ZoomIn = value;
      }
    }

    public void ZoomIn( bool state )
    {
      if( ZoomIn_ITEM != null )
      {
        ZoomIn_ITEM.SetControlState( state ? UIButton.CONTROL_STATE.ACTIVE : UIButton.CONTROL_STATE.NORMAL );
      }
    }

    public Brivenex.UserInterface.Item.Item ZoomOut_ITEM {
      get {
        return m_ZoomOut;
      }
      set {
        m_ZoomOut = value;
      }
    }

    public void ZoomOut( bool state )
    {
      if( ZoomOut_ITEM != null )
      {
        ZoomOut_ITEM.SetControlState( state ? UIButton.CONTROL_STATE.ACTIVE : UIButton.CONTROL_STATE.NORMAL );
      }
    }

    //
    // Interface Input Events
    //
    public Brivenex.UserInterface.Item.Item IncreaseLevel_ITEM {
      get {
        return m_IncreaseLevel;
      }
      set {
        m_IncreaseLevel = value;
      }
    }

    /// <summary>
    /// Receives the bool passed by InterfaceInput.OnActionNext, so the item stays ACTIVE until that
    /// event reports false.
    /// </summary>
    public void IncreaseLevel( bool state )
    {
      if( IncreaseLevel_ITEM != null )
      {
        IncreaseLevel_ITEM.SetControlState( state ? UIButton.CONTROL_STATE.ACTIVE : UIButton.CONTROL_STATE.NORMAL );
      }
    }

    public Brivenex.UserInterface.Item.Item DecreaseLevel_ITEM {
      get {
        return m_DecreaseLevel;
      }
      set {
        m_DecreaseLevel = value;
      }
    }

    /// <summary>
    /// Works like IncreaseLevel, driven by OnActionPrevious instead; a missing item makes the event
    /// do nothing here.
    /// </summary>
    public void DecreaseLevel( bool state )
    {
      if( DecreaseLevel_ITEM != null )
      {
        DecreaseLevel_ITEM.SetControlState( state ? UIButton.CONTROL_STATE.ACTIVE : UIButton.CONTROL_STATE.NORMAL );
      }
    }
  }
}
