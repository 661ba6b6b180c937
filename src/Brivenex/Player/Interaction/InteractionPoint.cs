/*
 * Acts as a trigger zone that registers itself with the player singleton while a collider on layer
 * 11 is inside. Action fires the event only while the player allows control, then unregisters.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Brivenex.Player.Interaction
{
	public class InteractionPoint : MonoBehaviour
	{
		public UnityEvent Event;

		public void Action ()
		{
			if ( Player.Instance.AllowControl )
			{
				if ( Event != null )
					Event.Invoke ();
				
				Player.Instance.RemoveInteractionPoint ( this );
			}
		}
		
		void OnTriggerEnter ( Collider collider )
		{
			if ( collider.gameObject.layer == 11 )
				Player.Instance.SetInteractionPoint ( this );
		}

		void OnTriggerExit ( Collider collider )
		{
			if ( collider.gameObject.layer == 11 )
				Player.Instance.RemoveInteractionPoint ( this );
		}
	}
}
