using UnityEngine;

namespace Brivenex.UserInterface.Item
{
  /// <summary>
  /// Wraps an EZ GUI button: pointer input goes through Item.Interaction, and SetControl greys it
  /// out and makes it unselectable.
  /// </summary>
  [RequireComponent( typeof( UIButton ) )]
  public class Button : Item
  {
    private UIButton m_InterfaceObject;

    public UIButton InterfaceObject {
      get {
        return m_InterfaceObject ?? (m_InterfaceObject = gameObject.GetComponent( typeof( UIButton ) ) as UIButton);
      }
    }

    void Start()
    {
      if( InterfaceObject != null )
      {
        InterfaceObject.AddInputDelegate( Interaction );
      }
    }

    public override void SetControlState( UIButton.CONTROL_STATE state )
    {
      // A disabled button stays disabled whatever state is asked for.
      if( !InterfaceObject.controlIsEnabled )
      {
        state = UIButton.CONTROL_STATE.DISABLED;
      }

      switch( state )
      {
        case UIButton.CONTROL_STATE.NORMAL:
          OnNormal( InterfaceObject.controlState == UIButton.CONTROL_STATE.ACTIVE ? "UIButton_Up" : string.Empty );
          break;
        case UIButton.CONTROL_STATE.OVER:
          OnOver( InterfaceObject.controlState == UIButton.CONTROL_STATE.NORMAL ? "UIButton_Over" : string.Empty );
          break;
        case UIButton.CONTROL_STATE.ACTIVE:
          OnActive( InterfaceObject.controlState != UIButton.CONTROL_STATE.ACTIVE ? "UIButton_Down" : string.Empty );
          break;
        default:
          break;
      }

      base.SetControlState( state );
    }
  }
}
