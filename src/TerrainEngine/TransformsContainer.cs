using UnityEngine;

namespace TerrainEngine
{
    /// <summary>
    /// The viewer points (cameras) the terrain is detailed around, by id. Thread safe: the LOD and
    /// object threads read it while the Unity thread updates it.
    /// </summary>
    public class TransformsContainer
    {
        private FList<Vector3> Positions = new FList<Vector3>(2);
        private FList<Quaternion> Rotations = new FList<Quaternion>(2);
        private FList<bool> Used = new FList<bool>(2);
        private FList<Vector3> Checked = new FList<Vector3>(2);
        private int Version, CheckedVersion = -1;

        public int AddTransform(Vector3 Position, Quaternion Rotation)
        {
            lock (this)
            {
                Version++;
                for (int i = 0; i < Used.Count; i++)
                {
                    if (!Used.array[i])
                    {
                        Used.array[i] = true;
                        Positions.array[i] = Position;
                        Rotations.array[i] = Rotation;
                        return i;
                    }
                }
                Used.Add(true);
                Positions.Add(Position);
                Rotations.Add(Rotation);
                return Used.Count - 1;
            }
        }

        public void UpdateTransform(int Id, Vector3 Position, Quaternion Rotation)
        {
            lock (this)
            {
                if (Id < 0 || Id >= Used.Count)
                    return;
                Positions.array[Id] = Position;
                Rotations.array[Id] = Rotation;
            }
        }

        public void RemoveTransform(int Id)
        {
            lock (this)
            {
                if (Id < 0 || Id >= Used.Count)
                    return;
                Used.array[Id] = false;
                Version++;
            }
        }

        /// <summary>
        /// True when a point was added or removed, or one moved more than MaxDistance, since the
        /// last call that returned true.
        /// </summary>
        public bool HasPositionChanged(float MaxDistance)
        {
            lock (this)
            {
                bool Changed = Version != CheckedVersion;
                for (int i = 0; i < Used.Count && !Changed; i++)
                    Changed = Used.array[i] && Vector3.Distance(Checked.array[i], Positions.array[i]) > MaxDistance;
                if (!Changed)
                    return false;
                CheckedVersion = Version;
                Checked.Clear();
                for (int i = 0; i < Used.Count; i++)
                    Checked.Add(Positions.array[i]);
                return true;
            }
        }

        /// <summary>
        /// The point closest to Position (by XZ distance when XZ). Position itself when there is
        /// none.
        /// </summary>
        public Vector3 GetClosest(Vector3 Position, bool XZ)
        {
            lock (this)
            {
                float Min = float.MaxValue;
                Vector3 Result = Position;
                for (int i = 0; i < Used.Count; i++)
                {
                    if (!Used.array[i])
                        continue;
                    Vector3 D = Positions.array[i] - Position;
                    if (XZ)
                        D.y = 0;
                    float Dist = D.sqrMagnitude;
                    if (Dist < Min)
                    {
                        Min = Dist;
                        Result = Positions.array[i];
                    }
                }
                return Result;
            }
        }

        /// <summary>
        /// XZ distance from Position (x, z) to the closest point; 0 when there is none.
        /// </summary>
        public float GetClosestXZDistance(Vector2 Position)
        {
            Vector3 P = new Vector3(Position.x, 0, Position.y);
            Vector3 C = GetClosest(P, true);
            C.y = 0;
            return Vector3.Distance(C, P);
        }
    }
}
