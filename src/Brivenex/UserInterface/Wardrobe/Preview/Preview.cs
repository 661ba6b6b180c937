/*
 * Shows a rotatable copy of the player's character for the wardrobe. On Awake it copies
 * DataManager.CharacterSheet into its own sheet and spawns a model from it under RotatorContainer.
 * Picking a clothing item changes one piece, writes the sheet back to DataManager and respawns the
 * model. Rotation accumulates Euler angles from the menu rotate events and a constant drift, and
 * LateUpdate applies it to RotatorContainer each frame.
 */
using UnityEngine;
using Brivenex.Input;
using Brivenex.City;
using Brivenex.Customization;
using Brivenex.Data;

namespace Brivenex.UserInterface.Wardrobe.Preview
{
	public class Preview : MonoBehaviour
	{
		#region Fields

		//INSPECTOR
		//------------------------------------------------------------------------------------------

		[SerializeField] public Wardrobe Wardrobe;
		[SerializeField] public UnityEngine.Camera Camera;
		[SerializeField] public Transform PositionContainer;
		[SerializeField] public Transform RotatorContainer;
		[SerializeField] public bool HasInput;
		[SerializeField] public Vector3 Rotation;
		[SerializeField] public float RotationMultiplier = 2f;
		[SerializeField] public GameObject PreviewObject;
		[SerializeField] public CharacterSheet CharacterSheet;

		#endregion

		#region Unity

		private void Awake()
		{
			Initialize();
		}

		private void Initialize()
		{
			Debug.Log( "<color=yellow>Initialize</color>" );

			CharacterSheet = new CharacterSheet();
			CharacterSheet.Copy( DataManager.CharacterSheet );
			DisplayCharacter( CharacterSheet );
		}

		private void OnEnable()
		{
			MenuInput.OnRotateVertical += RotateVertical;
			MenuInput.OnRotateHorizontal += RotateHorizontal;
		}

		private void OnDisable()
		{
			MenuInput.OnRotateVertical -= RotateVertical;
			MenuInput.OnRotateHorizontal -= RotateHorizontal;
		}

		private void LateUpdate()
		{
			// Adds a slow spin every frame: -0.125 × RotationMultiplier (default 2) is -0.25
			// degrees of yaw per frame, so the speed follows the frame rate. The call also sets
			// HasInput true each frame.
			RotateHorizontal( -0.125f );
			RotatorContainer.localRotation = Quaternion.Euler( Rotation );
		}

		/// <summary>
		/// Only one axis changes per call, and horizontal wins when both are non-zero. Angles are
		/// never wrapped or clamped.
		/// </summary>
		private void Rotate( float horizontal, float vertical )
		{
			if( horizontal != 0 )
			{
				float value = Rotation.y;
				value += horizontal;
				Rotation.y = value;
				HasInput = true;
			}
			else if( vertical != 0 )
			{
				float value = Rotation.x;
				value += vertical;
				Rotation.x = value;
				HasInput = true;
			}
			else
			{
				HasInput = false;
			}
		}

		private void RotateVertical( float value )
		{
			Rotate( 0, value * RotationMultiplier );
		}

		private void RotateHorizontal( float value )
		{
			Rotate( value * RotationMultiplier, 0 );
		}

		#endregion

		#region Methods

		/// <summary>
		/// Items whose rank is above the city job rank are ignored, leaving the sheet, the saved
		/// sheet and the model unchanged. Otherwise the piece is set and copied into DataManager's
		/// sheet at once, not only on confirm, before the model is rebuilt.
		/// </summary>
		public void DisplayCharacter( Customization.Data data )
		{
			if( data.Rank > CityControl.Instance.Jobs.Rank )
			{
				return;
			}

			CharacterSheet.SetPiece( data.ClothingType, data.Key );
			DataManager.CharacterSheet.Copy( CharacterSheet );
			DisplayCharacter( CharacterSheet );
		}

		public void DisplayCharacter( CharacterSheet characterSheet )
		{
			// Resets the spin so every newly spawned model starts from the same orientation.
			Rotation = Vector3.zero;
			RotatorContainer.eulerAngles = Vector3.zero;

			if( PreviewObject != null )
			{
				// Destroy takes effect at the end of the frame, so the old model still exists
				// while the new one is spawned.
				Destroy( PreviewObject );
			}

			PreviewObject = null;
			PreviewObject = CharacterSpawner.Instance.Spawn( characterSheet, false ).gameObject;
			
			if (PreviewObject != null)
			{
				PreviewObject.transform.parent = RotatorContainer;
				// Placed 0.85 below the container origin and turned 180 degrees about Y relative
				// to it, at unit scale.
				PreviewObject.transform.localPosition = new Vector3( 0, -0.85f, 0 );
				PreviewObject.transform.localEulerAngles = new Vector3( 0, 180, 0 );
				PreviewObject.transform.localScale = Vector3.one;
				Transform[] children = PreviewObject.transform.GetComponentsInChildren<Transform>();
				for( int i = 0; i < children.Length; i++ )
				{
					// GetComponentsInChildren includes the root, so the whole model goes onto
					// layer 30 and renders only for cameras whose culling mask includes that
					// layer.
					children[i].gameObject.layer = 30;
				}
			}
		}

		/// <summary>
		/// Uses the root's own renderer if it has one. Otherwise it averages the child renderers'
		/// centers as a seed and grows a zero-size box to cover each renderer. With no renderers at
		/// all, the 0/0 division gives a NaN center.
		/// </summary>
		private Bounds GetBounds( GameObject t_object )
		{
			Renderer ren = null;
			ren = t_object.GetComponent( typeof( Renderer ) ) as Renderer;
			if( ren != null )
			{
				return ren.bounds;
			}
			else
			{
				Vector3 center = Vector3.zero;
				Renderer[] renders = t_object.GetComponentsInChildren<Renderer>();
				for( int i = 0; i < renders.Length; i++ )
				{
					center += renders[i].bounds.center;
				}
				center /= renders.Length;
				Bounds bounds = new Bounds( center, Vector3.zero );
				for( int i = 0; i < renders.Length; i++ )
				{
					bounds.Encapsulate( renders[i].bounds );
				}
				return bounds;
			}
		}

		#endregion
	}
}
