/*
 * A component for one placed road frame. It holds the frame's FrameData, spawns a body prefab, and
 * plays a placement particle effect and sound. While enabled it listens to the static piece-key
 * update and road-frame removal events. The subscriptions are paired in OnEnable and OnDisable, so
 * a disabled or destroyed frame receives neither event.
 */
namespace Brivenex.City.Infrastructure.Road
{
    using System.Collections.Generic;
    using UnityEngine;
    using DarkTonic.MasterAudio;
    using Brivenex.Audio;
    using Brivenex.City.Construction;

    public class Frame : MonoBehaviour
    {
        // DATA
        [SerializeField]
        public FrameData FrameData;

        [DoNotSerialize]
        public ParticleSystem Effect;

        [DoNotSerialize]
        public GameObject Body;

        public void Initialize(FrameData frameData)
        {
            FrameData = frameData;
        }

        void OnEnable()
        {
            Piece.PieceKeyUpdate += OnPieceKeyUpdate;
            Construction.OnRemoveRoadFrame += Remove;
        }

        void OnDisable()
        {
            Piece.PieceKeyUpdate -= OnPieceKeyUpdate;
            Construction.OnRemoveRoadFrame -= Remove;
        }

        /// <summary>
        /// Passes key remaps on to FrameData, and ignores them until FrameData has been assigned.
        /// </summary>
        void OnPieceKeyUpdate(int originalSectionKey, int newSectionKey, int originalPieceKey, int newPieceKey)
        {
            if(FrameData != null)
            {
                FrameData.OnPieceKeyUpdate(originalSectionKey, newSectionKey, originalPieceKey, newPieceKey);
            }
        }

        /// <summary>
        /// Destroys any previous body first, then spawns the new one as a child at this frame's
        /// position and rotation. An existing effect is placed 0.2 above the frame and, when the
        /// section is found, turned to match the section's rotation.
        /// </summary>
        public void Spawn(string path)
        {
            if(Body != null)
            {
                Destroy(Body);
                Body = null;
            }

            Body = Instantiate(Resources.Load(path, typeof(GameObject)), transform.position, transform.rotation, transform) as GameObject;

            if(Effect != null)
            {
                Effect.transform.position = transform.position + new Vector3(0, 0.2f, 0);
                if(FrameData != null)
                {
                    SectionData section = Road.Instance.get_Section(FrameData.SectionKey);
                    if(section != null)
                    {
                        Effect.transform.rotation = section.Rotation;
                    }
                }
            }
        }

        /// <summary>
        /// The effect is created on the first call. The placement sound plays even when no effect
        /// could be loaded.
        /// </summary>
        public void Play()
        {
            if(Effect == null)
            {
                SpawnEffect();
            }
            
            if(Effect != null)
            {
                Effect.Play();

            }

            MasterAudio.PlaySound3DAtTransformAndForget(AudioData.RoadSidewalk_Placement, transform, 1.0f, null, 0f, null);
        }

        public void Disable()
        {
            if(Effect != null)
            {
                Effect.Clear();
                Effect.Stop();
            }
        }

        void SpawnEffect()
        {
            // The effect is created without a parent, so it does not move with the frame.
            Effect = Instantiate(Resources.Load(EffectPath(), typeof(ParticleSystem))) as ParticleSystem;

            if(Effect != null)
            {
                Effect.transform.position = transform.position + new Vector3(0, 0.2f, 0);
                if(FrameData != null)
                {
                    SectionData section = Road.Instance.get_Section(FrameData.SectionKey);
                    if(section != null)
                    {
                        Effect.transform.rotation = section.Rotation;
                    }
                }
            }
        }

        /// <summary>
        /// Intersection pieces get the intersection puff. Every other case, including missing data
        /// or a missing piece, gets the straight puff.
        /// </summary>
        private string EffectPath()
        {
            if(FrameData != null)
            {
                Piece piece = Road.Instance.get_Piece(FrameData.SectionKey, FrameData.PieceKey);
                if(piece != null)
                {
                    if(piece.Intersection)
                    {
                        return "Infrastructure/Roads/Particles/SmokePuff_Road_Intersection";
                    }
                    else
                    {
                        return "Infrastructure/Roads/Particles/SmokePuff_Road_Straight";
                    }
                }
            }

            return "Infrastructure/Roads/Particles/SmokePuff_Road_Straight";
        }

        /// <summary>
        /// Every enabled frame receives each removal event. With FrameData present, the keys are
        /// passed to FrameData.Remove. Without it, the frame destroys itself whatever keys were
        /// sent.
        /// </summary>
        public void Remove(int sectionKey, int pieceKey)
        {
            if(FrameData != null)
            {
                FrameData.Remove(sectionKey, pieceKey);
            }
            else
            {
                Destroy();
            }
        }

        public void Destroy()
        {
            Destroy(gameObject);
        }
    }
}
