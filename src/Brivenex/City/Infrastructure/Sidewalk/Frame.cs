/*
 * Drives the scene object for one sidewalk construction frame. While enabled, it listens to two
 * static events. Piece key changes go to its FrameData. Sidewalk frame removals go to
 * FrameData.Remove with their keys, or destroy the frame when it has no data. Spawn swaps in a new
 * body prefab. Play creates the smoke effect on first use, then plays it and a placement sound.
 * The effect sits 0.2 above the frame and copies the rotation of the sidewalk section named by the
 * frame's SectionKey.
 */
using DarkTonic.MasterAudio;
using Brivenex.Audio;
using UnityEngine;
using System.Collections.Generic;

namespace Brivenex.City.Infrastructure.Sidewalk {
	public class Frame : MonoBehaviour {
		[SerializeField] public FrameData FrameData;
		[DoNotSerialize] public ParticleSystem Effect;
		[DoNotSerialize] public GameObject Body;

		public void Initialize (FrameData frameData) {
			FrameData = frameData;
		}

		void OnEnable () {
			// Subscribing here and unsubscribing in OnDisable keeps the static events from
			// reaching disabled or destroyed frames.
			Piece.PieceKeyUpdate += OnPieceKeyUpdate;
			Construction.Construction.OnRemoveSidewalkFrame += Remove;
		}

		void OnDisable () {
			Piece.PieceKeyUpdate -= OnPieceKeyUpdate;
			Construction.Construction.OnRemoveSidewalkFrame -= Remove;
		}

		void OnPieceKeyUpdate (int originalSectionKey, int newSectionKey, int originalPieceKey, int newPieceKey) {
			if (FrameData != null) {
				FrameData.OnPieceKeyUpdate (originalSectionKey, newSectionKey, originalPieceKey, newPieceKey);
			}
		}

		public void Spawn (string path) {
			if (Body != null) {
				// Any previous body is destroyed first, so the frame holds at most one body,
				// parented under this transform.
				Destroy (Body);
				Body = null;
			}
			
			Body = Instantiate (Resources.Load (path, typeof (GameObject)), transform.position, transform.rotation, transform) as GameObject;

			if (Effect != null) {
				Effect.transform.position = transform.position + new Vector3(0, .2f, 0);
				if (FrameData != null) {
					SectionData sectionData = Sidewalk.Instance.get_Section(this.FrameData.SectionKey);
					if (sectionData != null) {
						Effect.transform.rotation = sectionData.Rotation;
					}
				}
			}
		}

		public void Play () {
			if (Effect == null) {
				SpawnEffect ();
			}
			if (Effect != null) {
				Effect.Play ();
			}

			MasterAudio.PlaySound3DAtTransformAndForget (AudioData.RoadSidewalk_Placement, transform);
		}

		public void Disable () {
			if (Effect != null) {
				Effect.Clear ();
				Effect.Stop ();
			}
		}
		void SpawnEffect () {
			Effect = Instantiate (Resources.Load (EffectPath (), typeof (ParticleSystem))) as ParticleSystem;
			if (Effect != null) {
				Effect.transform.position = transform.position + new Vector3(0, .2f, 0);
				if (FrameData != null) {
					SectionData sectionData = Sidewalk.Instance.get_Section (FrameData.SectionKey);
					if (sectionData != null) {
						Effect.transform.rotation = sectionData.Rotation;
					}
				}
			}
		}

		string EffectPath () {
			return "Infrastructure/Sidewalks/Particles/SmokePuff_Sidewalk";
		}

		public void Remove (int sectionKey, int pieceKey) {
			if (FrameData != null) {
				FrameData.Remove (sectionKey, pieceKey);
			} else {
				Destroy ();
			}
		}

		public void Destroy () {
			Destroy (gameObject);
		}
	}
}
