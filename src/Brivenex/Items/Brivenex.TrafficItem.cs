/*
 * Reports whether a traffic item sits in a valid spot through one static event shared by every
 * instance. Enabling resets the state to invalid and asks the ItemPreview singleton to preview
 * traffic directors, and disabling clears them.
 */
namespace Brivenex.Items
{
	using System;
	using UnityEngine;
	using Object=System.Object;

	public class TrafficItem:
		MonoBehaviour
	{
		#region Variables

		#region Events

		public delegate void TrafficItemEvent(Boolean state);

		public static event TrafficItemEvent OnValidPlacement;

		#endregion

		[SerializeField]
		public Brivenex.City.Traffic.Socket Socket;

		#endregion

		#region Initialization

		private void OnEnable()
		{
			this.Initialize();
		}

		private void Initialize()
		{
			this.SetState(false);

			ItemPreview.Instance.call_OnPreviewTrafficDirectors();
		}

		private void OnDisable()
		{
			ItemPreview.Instance.clear_TrafficDirectors();
		}

		#endregion

		#region Operations

		/// <summary>
		/// A null socket leaves the stored Socket as it was, whereas the one-argument overload sets
		/// it to null.
		/// </summary>
		public void SetState(Boolean state, Brivenex.City.Traffic.Socket socket)
		{
			if(socket != null)
			{
				this.Socket = socket;
			}

			if(OnValidPlacement != null)
			{
				OnValidPlacement(state);
			}
		}

		public void SetState(Boolean state)
		{
			this.Socket = null;

			if(OnValidPlacement != null)
			{
				OnValidPlacement(state);
			}
		}

		#endregion
	}
}
