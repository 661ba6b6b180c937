/*
 * Wraps an Inspector-configured UnityEvent with an active flag and an optional repeat-while-held
 * mode. Invoke(bool) records the state and fires the event once. Its return value tells the caller
 * whether to start the Invoke() coroutine, which keeps firing every LoopTimer seconds while the
 * flag stays set.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections;

namespace Brivenex.UserInterface
{
	[System.Serializable]
	public class InputEvent
	{
		#region Properties

		public bool Active
		{
			get { return m_Active; }
			set { m_Active = value; }
		}

		public float ActiveTimer
		{
			get { return m_ActiveTimer; }
			set { m_ActiveTimer = value; }
		}

		public bool LoopWhileActive
		{
			get { return m_LoopWhileActive; }
			set { m_LoopWhileActive = value; }
		}

		public float LoopTimer
		{
			get { return m_LoopTimer; }
			set { m_LoopTimer = value; }
		}

		public UnityEvent Event
		{
			get { return m_Event; }
			set { m_Event = value; }
		}

		#endregion

		#region Fields

		//INSPECTOR
		//------------------------------------------------------------------------------------------

		private bool m_Active;
		private float m_ActiveTimer;
		[SerializeField][Tooltip( "Loops the Action on a timer while held down" )] private bool m_LoopWhileActive;
		[SerializeField][Tooltip( "Delay in seconds between action calls." )] private float m_LoopTimer;
		[SerializeField][Tooltip( "Action that occurs when activating this item." )] public UnityEvent m_Event;

		#endregion

		#region Methods

		/// <summary>
		/// Fires only when state is true, Event is non-null and it has at least one persistent
		/// (Inspector-added) listener. Listeners added only at runtime are not counted by
		/// GetPersistentEventCount. Returns true only when it fired and LoopWhileActive is set.
		/// </summary>
		public bool Invoke( bool state )
		{
			Active = state;
			if( Active &&
				Event != null &&
				Event.GetPersistentEventCount() > 0 )
			{
				Event.Invoke();
				return Active && LoopWhileActive;
			}

			return false;
		}

		/// <summary>
		/// The first repeat comes one LoopTimer after the start, and the flag and UI-hit test are
		/// checked again after each wait. With LoopTimer 0.5 and a 1.2 s hold, it fires at 0.5 s
		/// and 1.0 s.
		/// </summary>
		public IEnumerator Invoke()
		{
			while( Active && !UIManager.instance.DidAnyPointerHitUI() )
			{
				yield return new WaitForSeconds( LoopTimer );
				if( Active && !UIManager.instance.DidAnyPointerHitUI() )
				{
					Event.Invoke();
				}
			}
		}

		#endregion
	}
}
