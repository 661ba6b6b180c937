/*
 * A serializable record of one placed design item. It holds the level index, world and local
 * position, world and local Euler rotation, local scale and world-space render bounds, and for
 * staircases the section count and three flags. Each vector is flattened into three float fields
 * so it is stored as plain numbers, and the Vector3 and Bounds properties rebuild them. The
 * constructors copy everything from the item's Transform and keep a reference to the live object.
 * UpdateWorldData later refreshes only the world position and rotation from that reference.
 */
using UnityEngine;
using System;
using System.Xml.Serialization;

namespace Brivenex.Items
{
    [Serializable, XmlRootAttribute("DesignData")]
    public class DesignData : Data
    {
        [SerializeField]
        public int LevelIndex;

        [SerializeField]
        public float Position_X;

        [SerializeField]
        public float Position_Y;

        [SerializeField]
        public float Position_Z;

        [SerializeField]
        public float LocalPosition_X;

        [SerializeField]
        public float LocalPosition_Y;

        [SerializeField]
        public float LocalPosition_Z;

        [SerializeField]
        public float Rotation_X;

        [SerializeField]
        public float Rotation_Y;

        [SerializeField]
        public float Rotation_Z;

        [SerializeField]
        public float LocalRotation_X;

        [SerializeField]
        public float LocalRotation_Y;

        [SerializeField]
        public float LocalRotation_Z;

        [SerializeField]
        public float Scale_X;

        [SerializeField]
        public float Scale_Y;

        [SerializeField]
        public float Scale_Z;

        [SerializeField]
        public float BoundCenter_X;

        [SerializeField]
        public float BoundCenter_Y;

        [SerializeField]
        public float BoundCenter_Z;

        [SerializeField]
        public float BoundSize_X;

        [SerializeField]
        public float BoundSize_Y;

        [SerializeField]
        public float BoundSize_Z;

        /// <summary>
        /// This is the live object the data was captured from. It is excluded from XML, so after
        /// loading it stays null until code assigns it, and UpdateWorldData then does nothing.
        /// </summary>
        [SerializeField]
        [XmlIgnore]
        public GameObject DesignItem;

        /// <summary>
        /// Only the staircase constructor fills this, from the count of Sections; other items keep
        /// zero and false in all four staircase fields.
        /// </summary>
        [SerializeField]
        public int Staircase_ActiveCount;

        [SerializeField]
        public bool Staircase_DiagonalState;

        [SerializeField]
        public bool Staircase_LeftState;

        [SerializeField]
        public bool Staircase_RightState;

        /// <summary>
        /// XmlSerializer needs this parameterless constructor to create instances when loading.
        /// </summary>
        public DesignData()
            : base()
        {

        }

        /// <summary>
        /// Takes a snapshot at construction time. World values come from position and eulerAngles,
        /// local values from localPosition and localEulerAngles, and scale from localScale only.
        /// Euler angles are in degrees, within 0 to 360, as Unity reports them.
        /// </summary>
        public DesignData(int levelIndex, Data data, Transform designItem)
            : base(data)
        {
            this.LevelIndex = levelIndex;
            this.Position_X = designItem.position.x;
            this.Position_Y = designItem.position.y;
            this.Position_Z = designItem.position.z;
            this.LocalPosition_X = designItem.localPosition.x;
            this.LocalPosition_Y = designItem.localPosition.y;
            this.LocalPosition_Z = designItem.localPosition.z;
            this.Rotation_X = designItem.eulerAngles.x;
            this.Rotation_Y = designItem.eulerAngles.y;
            this.Rotation_Z = designItem.eulerAngles.z;
            this.LocalRotation_X = designItem.localEulerAngles.x;
            this.LocalRotation_Y = designItem.localEulerAngles.y;
            this.LocalRotation_Z = designItem.localEulerAngles.z;
            this.Scale_X = designItem.localScale.x;
            this.Scale_Y = designItem.localScale.y;
            this.Scale_Z = designItem.localScale.z;
            this.DesignItem = designItem.gameObject;
            this.SetBounds(designItem);
        }

        /// <summary>
        /// Does the same capture as the other constructor and also stores the staircase's section
        /// count and its diagonal, left and right flags. staircase must not be null, because its
        /// members are read directly.
        /// </summary>
        public DesignData(int levelIndex, Data data, Staircase.Staircase staircase, Transform designItem)
            : base(data)
        {
            this.LevelIndex = levelIndex;
            this.Position_X = designItem.position.x;
            this.Position_Y = designItem.position.y;
            this.Position_Z = designItem.position.z;
            this.LocalPosition_X = designItem.localPosition.x;
            this.LocalPosition_Y = designItem.localPosition.y;
            this.LocalPosition_Z = designItem.localPosition.z;
            this.Rotation_X = designItem.eulerAngles.x;
            this.Rotation_Y = designItem.eulerAngles.y;
            this.Rotation_Z = designItem.eulerAngles.z;
            this.LocalRotation_X = designItem.localEulerAngles.x;
            this.LocalRotation_Y = designItem.localEulerAngles.y;
            this.LocalRotation_Z = designItem.localEulerAngles.z;
            this.Scale_X = designItem.localScale.x;
            this.Scale_Y = designItem.localScale.y;
            this.Scale_Z = designItem.localScale.z;
            this.DesignItem = designItem.gameObject;
            this.SetBounds(designItem);

            this.Staircase_ActiveCount = staircase.Sections.Count;
            this.Staircase_DiagonalState = staircase.DiagonalState;
            this.Staircase_LeftState = staircase.LeftState;
            this.Staircase_RightState = staircase.RightState;
        }

        /// <summary>
        /// These read-only views build a new Vector3 from the stored floats on each access. They
        /// are excluded from XML, so only the flat fields are written.
        /// </summary>
        [DoNotSerialize]
        [XmlIgnore]
        public Vector3 Position
        {
            get
            {
                return new Vector3(this.Position_X, this.Position_Y, this.Position_Z);
            }
        }

        [DoNotSerialize]
        [XmlIgnore]
        public Vector3 LocalPosition
        {
            get
            {
                return new Vector3(this.LocalPosition_X, this.LocalPosition_Y, this.LocalPosition_Z);
            }
        }

        [DoNotSerialize]
        [XmlIgnore]
        public Vector3 Rotation
        {
            get
            {
                return new Vector3(this.Rotation_X, this.Rotation_Y, this.Rotation_Z);
            }
        }

        [DoNotSerialize]
        [XmlIgnore]
        public Vector3 LocalRotation
        {
            get
            {
                return new Vector3(this.LocalRotation_X, this.LocalRotation_Y, this.LocalRotation_Z);
            }
        }

        [DoNotSerialize]
        [XmlIgnore]
        public Vector3 Scale
        {
            get
            {
                return new Vector3(this.Scale_X, this.Scale_Y, this.Scale_Z);
            }
        }

        /// <summary>
        /// Reads and writes the six BoundCenter and BoundSize fields. Setting it is how SetBounds
        /// stores a renderer's box.
        /// </summary>
        [DoNotSerialize]
        public Bounds Bounds
        {
            get
            {
                return new Bounds(new Vector3(this.BoundCenter_X, this.BoundCenter_Y, this.BoundCenter_Z),
                    new Vector3(this.BoundSize_X, this.BoundSize_Y, this.BoundSize_Z));
            }
            set
            {
                this.BoundCenter_X = value.center.x;
                this.BoundCenter_Y = value.center.y;
                this.BoundCenter_Z = value.center.z;
                this.BoundSize_X = value.size.x;
                this.BoundSize_Y = value.size.y;
                this.BoundSize_Z = value.size.z;
            }
        }

        /// <summary>
        /// Takes the world-space bounds of a Renderer on the item itself, or else the first one
        /// found among its children. If neither exists, the bound fields keep their current values,
        /// which are zero for a new record. Only that single renderer is used, so other renderers
        /// on the item do not widen the box.
        /// </summary>
        public void SetBounds(Transform designItem)
        {
            Renderer renderer = designItem.GetComponent(typeof(Renderer)) as Renderer;

            if (renderer == null)
            {
                renderer = designItem.GetComponentInChildren(typeof(Renderer)) as Renderer;
            }

            if (renderer != null)
            {
                this.Bounds = renderer.bounds;
            }
        }

        /// <summary>
        /// Refreshes the world position and rotation from the live object and leaves local values,
        /// scale and bounds as first captured. With no live object the stored values stay
        /// unchanged.
        /// </summary>
        public void UpdateWorldData()
        {
            if (this.DesignItem != null)
            {
                this.Position_X = DesignItem.transform.position.x;
                this.Position_Y = DesignItem.transform.position.y;
                this.Position_Z = DesignItem.transform.position.z;

                this.Rotation_X = DesignItem.transform.eulerAngles.x;
                this.Rotation_Y = DesignItem.transform.eulerAngles.y;
                this.Rotation_Z = DesignItem.transform.eulerAngles.z;
            }
        }
    }
}
