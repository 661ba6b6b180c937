/*
 * Enables or disables a confirm button from placement-validity events and drives four rotate and
 * scale items from boolean press states. Each enable turns the button on again, and it then
 * follows whatever the three OnValidPlacement events report until the component is disabled. Each
 * rotate or scale method first shows the press state on its item and then passes the same value to
 * the item's Action.
 */
using UnityEngine;

namespace Brivenex.UserInterface.Item.Listener
{
  public class DecorateInputListener : MonoBehaviour
  {
    public Button button_Confirm;

    [SerializeField]
    private Item m_RotateLeft;

    [SerializeField]
    private Item m_RotateRight;

    [SerializeField]
    private Item m_IncreaseScale;

    [SerializeField]
    private Item m_DecreaseScale;

    void OnEnable()
    {
      // Reset to enabled before subscribing, so the button does not keep a disabled state left
      // over from the last time this component was active.
      SetConfirmState( true );
      Items.TrafficItem.OnValidPlacement += SetConfirmState;
      Items.CrosswalkItem.OnValidPlacement += SetConfirmState;
      Brivenex.Equipment.Decorate.Decorate.OnValidPlacement += SetConfirmState;
    }
    void OnDisable()
    {
      // The events are reached through their types rather than through an instance, so without
      // these removals they would keep calling into this component after it is disabled.
      Items.TrafficItem.OnValidPlacement -= SetConfirmState;
      Items.CrosswalkItem.OnValidPlacement -= SetConfirmState;
      Brivenex.Equipment.Decorate.Decorate.OnValidPlacement -= SetConfirmState;
    }

    public void SetConfirmState( bool state )
    {
      button_Confirm.SetControl( state );
    }

    //
    // Global Items
    //
    public Brivenex.UserInterface.Item.Item RotateLeft_ITEM {
      get {
        return m_RotateLeft;
      }
      set {
        m_RotateLeft = value;
      }
    }

    /// <summary>
    /// True shows the item as ACTIVE and false shows it as NORMAL before Action receives the same
    /// value; an unassigned item makes the call do nothing.
    /// </summary>
    public void RotateLeft( bool state )
    {
      if( RotateLeft_ITEM != null )
      {
        RotateLeft_ITEM.SetControlState( state ? UIButton.CONTROL_STATE.ACTIVE : UIButton.CONTROL_STATE.NORMAL );
        RotateLeft_ITEM.Action( state );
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
        RotateRight_ITEM.Action( state );
      }
    }

    public Brivenex.UserInterface.Item.Item IncreaseScale_ITEM {
      get {
        return m_IncreaseScale;
      }
      set {
        m_IncreaseScale = value;
      }
    }

    public void IncreaseScale( bool state )
    {
      if( IncreaseScale_ITEM != null )
      {
        IncreaseScale_ITEM.SetControlState( state ? UIButton.CONTROL_STATE.ACTIVE : UIButton.CONTROL_STATE.NORMAL );
        IncreaseScale_ITEM.Action( state );
      }
    }

    public Brivenex.UserInterface.Item.Item DecreaseScale_ITEM {
      get {
        return m_DecreaseScale;
      }
      set {
        m_DecreaseScale = value;
      }
    }

    public void DecreaseScale( bool state )
    {
      if( DecreaseScale_ITEM != null )
      {
        DecreaseScale_ITEM.SetControlState( state ? UIButton.CONTROL_STATE.ACTIVE : UIButton.CONTROL_STATE.NORMAL );
        DecreaseScale_ITEM.Action( state );
      }
    }
  }
}
