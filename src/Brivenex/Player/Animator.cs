/*
 * Wraps the player's Unity Animator so other code can set parameters, cross-fade and play states
 * without checking that it is ready, and routes animation events back into the player. Initialize
 * stores the controller and caches parameter hashes; each setter then checks that the controller
 * is present and initialized and otherwise does nothing. AnimationEvent turns an AnimatorBehaviour
 * value into calls on the Player singleton, its Equipment, the UserInterface singleton or
 * InputControl vibration, so those instances must exist when events fire.
 */
using UnityEngine;


using Brivenex.UserInterface;

namespace Brivenex.Player
{
	public class Animator
	{
		/// <summary>
		/// Null until Initialize; the setters skip silently while it is null or not yet
		/// initialized.
		/// </summary>
		[DoNotSerialize]					public UnityEngine.Animator					AnimatorController;

		/// <summary>
		/// Last requested motion state, compared before writing so that repeats are not sent.
		/// </summary>
		[DoNotSerialize]					public int									MotionState;

		/// <summary>
		/// Hashes spare a string lookup on every call; Initialize fills these except HashCarrying,
		/// and SetCarrying sets its parameter by name.
		/// </summary>
		[DoNotSerialize]					public int									HashMovementSpeed;
		[DoNotSerialize]					public int									HashMovementHorizontal;
		[DoNotSerialize]					public int									HashMovementVertical;
		[DoNotSerialize]					public int									HashGrounded;
		[DoNotSerialize]					public int									HashAirTime;
		[DoNotSerialize]					public int									HashCarrying;

		public Animator												()
		{
		}

		public void													Initialize											(UnityEngine.Animator value)
		{
			AnimatorController = value;

			HashMovementSpeed										= UnityEngine.Animator.StringToHash ("MovementSpeed");
			HashMovementHorizontal									= UnityEngine.Animator.StringToHash ("MovementHorizontal");
			HashMovementVertical									= UnityEngine.Animator.StringToHash ("MovementVertical");
			HashGrounded											= UnityEngine.Animator.StringToHash ("Grounded");
			HashAirTime												= UnityEngine.Animator.StringToHash ("AirTime");
		}

		public void													AnimationEvent										(AnimatorBehaviour behaviour)
		{
			// Jackhammer and laser events pass step codes 0 through 3 to Equipment, following the
			// order of their cases below.
			switch (behaviour)
			{
				case AnimatorBehaviour.LockControl:
				{
					Player.Instance.LockControl ();
					break;
				}
				case AnimatorBehaviour.UnlockControl:
				{
					Player.Instance.UnlockControl ();
					break;
				}
				case AnimatorBehaviour.Jump:
				{
					Player.Instance.PerformJump ();
					break;
				}
				// Land and PerformAction are accepted but do nothing.
				case AnimatorBehaviour.Land:
				{
					break;
				}
				case AnimatorBehaviour.EquipTool:
				{
					Player.Instance.Equipment.Equip ();
					break;
				}
				case AnimatorBehaviour.UnequipTool:
				{
					Player.Instance.Equipment.Unequip ();
					break;
				}
				case AnimatorBehaviour.HideTool:
				{
					Player.Instance.Equipment.Hide ();
					break;
				}
				case AnimatorBehaviour.DisplayTool:
				{
					Player.Instance.Equipment.Display ();
					break;
				}
				case AnimatorBehaviour.CompleteEquip:
				{
					// Clears Equipment.Animating when the equip animation reports that it has
					// finished.
					Player.Instance.Equipment.Animating = false;
					break;
				}

				case AnimatorBehaviour.EquipJackhammer:
				{
					Player.Instance.Equipment.JackhammerControl (0);
					break;
				}
				case AnimatorBehaviour.JackhammerEffect:
				{
					Player.Instance.Equipment.JackhammerControl (1);
					break;
				}
				case AnimatorBehaviour.JackhammerDestroy:
				{
					Player.Instance.Equipment.JackhammerControl (2);
					break;
				}
				case AnimatorBehaviour.HideJackhammer:
				{
					Player.Instance.Equipment.JackhammerControl (3);
					break;
				}

				case AnimatorBehaviour.SetUpLaser:
				{
					Player.Instance.Equipment.LaserControl (0);
					break;
				}
				case AnimatorBehaviour.DropLaser:
				{
					Player.Instance.Equipment.LaserControl (1);
					break;
				}
				case AnimatorBehaviour.PickUpLaser:
				{
					Player.Instance.Equipment.LaserControl (2);
					break;
				}
				case AnimatorBehaviour.TakeDownLaser:
				{
					// Takes the laser down, then restores the equipment menu substate.
					Player.Instance.Equipment.LaserControl (3);
					Player.Instance.Equipment.SetMenuSubstate ();
					break;
				}

				case AnimatorBehaviour.Enter:
				{
					Player.Instance.EntryComplete ();
					break;
				}
				case AnimatorBehaviour.Exit:
				{
					Player.Instance.ExitComplete ();
					break;
				}



				case AnimatorBehaviour.PerformAction:
				{
					break;
				}

				case AnimatorBehaviour.HideActionBar:
				{
					// Hiding calls the UserInterface directly, while DisplayActionBar below goes
					// through Equipment.SetMenuSubstate instead.
					UserInterface.UserInterface.Instance.SetActionBar (false);
					break;
				}

				case AnimatorBehaviour.DisplayActionBar:
				{
					Player.Instance.Equipment.SetMenuSubstate ();
					break;
				}


				case AnimatorBehaviour.VibrateLow:
				{
					// Three fixed argument pairs for InputControl.Vibrate, with the first value
					// rising from low to hard.
					InputControl.Instance.Vibrate (0.15f, 0.10f);
					break;
				}
				case AnimatorBehaviour.VibrateMedium:
				{
					InputControl.Instance.Vibrate (0.30f, 0.25f);
					break;
				}
				case AnimatorBehaviour.VibrateHard:
				{
					InputControl.Instance.Vibrate (0.75f, 0.25f);
					break;
				}
			}
		}

		public void													SetMotionState										(int value)
		{
			// The field is updated even when the controller is not ready, so sending the same
			// value later will not reach the controller.
			if( MotionState != value )
			{
				MotionState = value;

				if( AnimatorController != null && AnimatorController.isInitialized )
				{
					AnimatorController.SetInteger ("MotionState", MotionState);
				}
			}
		}

		public void													SetSwimmingState												(bool state)
		{
			if (AnimatorController != null && AnimatorController.isInitialized)
			{
				AnimatorController.SetBool ("Swimming", state);
			}
		}

		public void													SetMovementSpeed									(float value)
		{
			if( AnimatorController != null && AnimatorController.isInitialized )
			{
				AnimatorController.SetFloat (HashMovementSpeed, value);
			}
		}

		public void													SetMovementHorizontal								(float value)
		{
			if( AnimatorController != null && AnimatorController.isInitialized )
			{
				AnimatorController.SetFloat (HashMovementHorizontal, value);
			}
		}

		public void													SetMovementVertical									(float value)
		{
			if( AnimatorController != null && AnimatorController.isInitialized )
			{
				AnimatorController.SetFloat (HashMovementVertical, value);
			}
		}

		public void													SetGrounded											(bool state)
		{
			if( AnimatorController != null && AnimatorController.isInitialized )
			{
				AnimatorController.SetBool (HashGrounded, state);
			}
		}

		public void													SetAirTime											(float value)
		{
			if( AnimatorController != null && AnimatorController.isInitialized )
			{
				AnimatorController.SetFloat (HashAirTime, value);
			}
		}

		public void													SetCarrying											(bool state)
		{
			if (AnimatorController != null && AnimatorController.isInitialized)
			{
				// The Carrying bool is set together with layer 1's weight: 0.9 while carrying, 0
				// otherwise.
				AnimatorController.SetBool ("Carrying", state);

				if (state)
				{
					AnimatorController.SetLayerWeight (1, 0.9f);
				}
				else
				{
					AnimatorController.SetLayerWeight (1, 0.0f);
				}
			}
		}

		public void													SetLoopAnimation									(bool state)
		{
			if( AnimatorController != null && AnimatorController.isInitialized )
			{
				AnimatorController.SetBool ("LoopAnimation", state);
			}
		}

		public void													CrossFade											(string name, float duration, int layer)
		{
			// Both CrossFade overloads share the readiness check; the hash form skips hashing the
			// name.
			if (AnimatorController != null && AnimatorController.isInitialized)
			{
				AnimatorController.CrossFade (name, duration, layer);
			}
		}

		public void													CrossFade											(int hash, float duration, int layer)
		{
			if (AnimatorController != null && AnimatorController.isInitialized)
			{
				AnimatorController.CrossFade (hash, duration, layer);
			}
		}

		public void													Play												(string name)
		{
			if( AnimatorController != null && AnimatorController.isInitialized )
			{
				AnimatorController.Play (name);
			}
		}

		public void													PlayIdle											()
		{	
			// Cross-fades on layer 0 over 0.1 to one of three fidget states picked at random.
			CrossFade (GetFidget (), 0.10f, 0);
		}

		private string												GetFidget											()
		{
			// The int overload excludes its upper bound, so only 0, 1 or 2 is drawn.
			switch (Random.Range (0, 3))
			{
				default:
				case 0:
				{
					return "Fidget.Fidget 1";
				}

				case 1:
				{
					return "Fidget.Fidget 2";
				}

				case 2:
				{
					return "Fidget.Fidget 3";
				}
			}
		}

		public bool													IsPlaying											(string name, int levelIndex = 0)
		{
			// Unlike the setters this has no readiness check, so Initialize must have given it a
			// controller first; it compares the current state on the given layer by name.
			return AnimatorController.GetCurrentAnimatorStateInfo (levelIndex).IsName (name);
		}
	}
}
