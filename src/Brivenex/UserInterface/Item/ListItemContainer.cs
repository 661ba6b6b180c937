using UnityEngine;

namespace Brivenex.UserInterface.Item
{
  /// <summary>
  /// Wraps an EZ GUI list item container, the row object a scroll list holds. Its state is shown on
  /// every button inside the row.
  /// </summary>
  public class ListItemContainer : Item
  {
    private UIListItemContainer m_InterfaceObject;

    public UIListItemContainer InterfaceObject {
      get {
        return m_InterfaceObject ?? (m_InterfaceObject = gameObject.GetComponent( typeof( UIListItemContainer ) ) as UIListItemContainer);
      }
    }

    public override void SetControlState( UIButton.CONTROL_STATE state )
    {
      base.SetControlState( state );

      UIButton[] buttons = GetComponentsInChildren<UIButton>( true );

      for( int i = 0; i < buttons.Length; i++ )
      {
        buttons[i].SetControlState( state );
      }
    }
  }
}
