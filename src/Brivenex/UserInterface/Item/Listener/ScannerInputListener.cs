/*
 * Holds twelve scanner-mode items and gives each one a public method that both shows the press and
 * performs it. Each method maps true to ACTIVE and false to NORMAL, then passes the same bool to
 * the item's Action, so a caller has to send both the press and the release for the item to return
 * to its resting look. This class subscribes to no events, so these methods run only when other
 * code calls them.
 */
using UnityEngine;

namespace Brivenex.UserInterface.Item.Listener
{
  public class ScannerInputListener : MonoBehaviour
  {
    /// <summary>
    /// Any serialized slot may be left empty; the matching method then does nothing.
    /// </summary>
    [SerializeField]
    private Item m_Confirm;

    [SerializeField]
    private Item m_Cancel;

    [SerializeField]
    private Item m_PositionForward;

    [SerializeField]
    private Item m_PositionRight;

    [SerializeField]
    private Item m_PositionBackward;

    [SerializeField]
    private Item m_PositionLeft;

    [SerializeField]
    private Item m_PositionUp;

    [SerializeField]
    private Item m_PositionDown;

    [SerializeField]
    private Item m_StepForward;

    [SerializeField]
    private Item m_ActionRight;

    [SerializeField]
    private Item m_StepBackward;

    [SerializeField]
    private Item m_ActionLeft;

    //
    // Global Events
    //
    public Brivenex.UserInterface.Item.Item Confirm_ITEM {
      get {
        return m_Confirm;
      }
      set {
        m_Confirm = value;
      }
    }

    /// <summary>
    /// The state is applied before Action runs, so the item already shows ACTIVE or NORMAL when its
    /// Action reacts to the same value.
    /// </summary>
    public void Confirm( bool state )
    {
      // The null check goes through the property, so an item assigned later through Confirm_ITEM
      // is used by the next call.
      if( Confirm_ITEM != null )
      {
        Confirm_ITEM.SetControlState( state ? UIButton.CONTROL_STATE.ACTIVE : UIButton.CONTROL_STATE.NORMAL );
        Confirm_ITEM.Action( state );
      }
    }

    public Brivenex.UserInterface.Item.Item Cancel_ITEM {
      get {
        return m_Cancel;
      }
      set {
        m_Cancel = value;
      }
    }

    /// <summary>
    /// Cancel follows the same order as Confirm; calling it with true and never with false leaves
    /// the item shown as ACTIVE.
    /// </summary>
    public void Cancel( bool state )
    {
      if( Cancel_ITEM != null )
      {
        Cancel_ITEM.SetControlState( state ? UIButton.CONTROL_STATE.ACTIVE : UIButton.CONTROL_STATE.NORMAL );
        Cancel_ITEM.Action( state );
      }
    }

    /// <summary>
    /// The properties and methods come in repeated pairs; a change to the shared pattern has to be
    /// made in every pair, because no helper holds it.
    /// </summary>
    public Brivenex.UserInterface.Item.Item PositionForward_ITEM {
      get {
        return m_PositionForward;
      }
      set {
        m_PositionForward = value;
      }
    }

    /// <summary>
    /// The six position methods cover forward, right, backward, left, up and down, each on its own
    /// item and each setting the state before calling Action.
    /// </summary>
    public void PositionForward( bool state )
    {
      if( PositionForward_ITEM != null )
      {
        PositionForward_ITEM.SetControlState( state ? UIButton.CONTROL_STATE.ACTIVE : UIButton.CONTROL_STATE.NORMAL );
        PositionForward_ITEM.Action( state );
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
        PositionRight_ITEM.Action( state );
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
        PositionBackward_ITEM.Action( state );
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
        PositionLeft_ITEM.Action( state );
      }
    }

    public Brivenex.UserInterface.Item.Item PositionUp_ITEM {
      get {
        return m_PositionUp;
      }
      set {
        m_PositionUp = value;
      }
    }

    public void PositionUp( bool state )
    {
      if( PositionUp_ITEM != null )
      {
        PositionUp_ITEM.SetControlState( state ? UIButton.CONTROL_STATE.ACTIVE : UIButton.CONTROL_STATE.NORMAL );
        PositionUp_ITEM.Action( state );
      }
    }

    public Brivenex.UserInterface.Item.Item PositionDown_ITEM {
      get {
        return m_PositionDown;
      }
      set {
        m_PositionDown = value;
      }
    }

    public void PositionDown( bool state )
    {
      if( PositionDown_ITEM != null )
      {
        PositionDown_ITEM.SetControlState( state ? UIButton.CONTROL_STATE.ACTIVE : UIButton.CONTROL_STATE.NORMAL );
        PositionDown_ITEM.Action( state );
      }
    }

    //
    // Intended Movement Events
    //
    public Brivenex.UserInterface.Item.Item StepForward_ITEM {
      get {
        return m_StepForward;
      }
      set {
        m_StepForward = value;
      }
    }

    /// <summary>
    /// The step and action methods behave exactly like the position methods: visual state first,
    /// then Action with the same bool.
    /// </summary>
    public void StepForward( bool state )
    {
      if( StepForward_ITEM != null )
      {
        StepForward_ITEM.SetControlState( state ? UIButton.CONTROL_STATE.ACTIVE : UIButton.CONTROL_STATE.NORMAL );
        StepForward_ITEM.Action( state );
      }
    }

    public Brivenex.UserInterface.Item.Item ActionRight_ITEM {
      get {
        return m_ActionRight;
      }
      set {
        m_ActionRight = value;
      }
    }

    public void ActionRight( bool state )
    {
      if( ActionRight_ITEM != null )
      {
        ActionRight_ITEM.SetControlState( state ? UIButton.CONTROL_STATE.ACTIVE : UIButton.CONTROL_STATE.NORMAL );
        ActionRight_ITEM.Action( state );
      }
    }

    public Brivenex.UserInterface.Item.Item StepBackward_ITEM {
      get {
        return m_StepBackward;
      }
      set {
        m_StepBackward = value;
      }
    }

    /// <summary>
    /// StepBackward pairs with StepForward, and ActionLeft with ActionRight, only through their
    /// names; no code links their states.
    /// </summary>
    public void StepBackward( bool state )
    {
      if( StepBackward_ITEM != null )
      {
        StepBackward_ITEM.SetControlState( state ? UIButton.CONTROL_STATE.ACTIVE : UIButton.CONTROL_STATE.NORMAL );
        StepBackward_ITEM.Action( state );
      }
    }

    public Brivenex.UserInterface.Item.Item ActionLeft_ITEM {
      get {
        return m_ActionLeft;
      }
      set {
        m_ActionLeft = value;
      }
    }

    /// <summary>
    /// As with every handler here, a false call with an unassigned item is ignored in the same way
    /// as a true one.
    /// </summary>
    public void ActionLeft( bool state )
    {
      if( ActionLeft_ITEM != null )
      {
        ActionLeft_ITEM.SetControlState( state ? UIButton.CONTROL_STATE.ACTIVE : UIButton.CONTROL_STATE.NORMAL );
        ActionLeft_ITEM.Action( state );
      }
    }
  }
}
