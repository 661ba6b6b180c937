using UnityEngine;

namespace Brivenex.UserInterface.Item
{
  /// <summary>
  /// Wraps an EZ GUI list item: a filter tab or the clickable part of a list row. Filter tabs are
  /// pooled: a filter moves them into its scroll list and Return hands them back to where they
  /// came from.
  /// </summary>
  public class ListItem : Item
  {
    private UIListItem m_InterfaceObject;

    /// <summary>
    /// Where the item lives while no scroll list holds it; taken from the first parent that is
    /// not a scroll list unless wired in the inspector.
    /// </summary>
    [SerializeField]
    private Transform m_Origin;

    public UIListItem InterfaceObject {
      get {
        return m_InterfaceObject ?? (m_InterfaceObject = gameObject.GetComponent( typeof( UIListItem ) ) as UIListItem);
      }
    }

    void Awake()
    {
      if( m_Origin == null && transform.parent != null && transform.parent.GetComponent( typeof( UIScrollList ) ) == null )
      {
        m_Origin = transform.parent;
      }
    }

    void Start()
    {
      if( InterfaceObject != null )
      {
        InterfaceObject.AddInputDelegate( Interaction );
      }
    }

    /// <summary>
    /// Called on every item of a list with the chosen index: only the matching one ends up selected
    /// and highlighted.
    /// </summary>
    public void Select( int index )
    {
      InterfaceObject.selected = ( InterfaceObject.Index == index );

      SetControlState( InterfaceObject.selected ? UIButton.CONTROL_STATE.ACTIVE : UIButton.CONTROL_STATE.NORMAL );
    }

    /// <summary>
    /// After ClearList(false) the item is inactive under the scroll list; it goes back to its
    /// origin, unselected.
    /// </summary>
    public void Return()
    {
      InterfaceObject.selected = false;
      SetControlState( UIButton.CONTROL_STATE.NORMAL );

      if( m_Origin != null )
      {
        transform.SetParent( m_Origin, false );
      }
    }
  }
}
