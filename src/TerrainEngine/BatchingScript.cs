/*
 * Combines many placed copies of a mesh into one mesh per source, drawn by that container's own
 * renderer. SetMesh picks or creates the container for a source and remembers it as current.
 * AddInstance files an instance into a slot, reusing slots that RemoveInstance freed, and
 * UpdateMesh bakes every live slot into the container's mesh. An Index of 65535 marks an instance
 * in no slot, and a ContainerIndex of 255 marks one with no container, which limits counts to 255
 * containers and 65535 slots.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace TerrainEngine
{
    /// <summary>
    /// Draws many copies of a mesh as one combined mesh per source mesh (a BatchingContainer,
    /// each on its own child object). SetMesh selects the container later instances go to;
    /// AddInstance/RemoveInstance change its list, and the processor rebuilds dirty containers
    /// with UpdateMesh. Instance positions are relative to Position.
    /// </summary>
    public class BatchingScript : TerrainSubScript
    {
        /// <summary>
        /// Callers pass this struct by ref so that AddInstance and RemoveInstance can write Index
        /// and ContainerIndex back. Index must be 65535 before the first AddInstance, because the
        /// default of 0 is refused.
        /// </summary>
        public struct BatchingInstance
        {
            public Vector3 Position;
            public Quaternion Rotation;
            public float Scale;
            public ushort Index;
            public byte ContainerIndex;
        }

        public class BatchingContainer
        {
            public BatchingScript Script;
            public Mesh Source;
            public Material[] Materials;
            /// <summary>
            /// Slots are addressed by BatchingInstance.Index. A removed slot stays in the array
            /// with Index 65535 and is skipped by UpdateMesh until AddInstance reuses it.
            /// </summary>
            public FList<BatchingInstance> Instances = new FList<BatchingInstance>(16);
            /// <summary>
            /// Holds the indexes of removed slots; the last one freed is reused first.
            /// </summary>
            public Stack<ushort> FreeSlots = new Stack<ushort>();
            public MeshFilter Filter;
            public MeshRenderer Renderer;

            /// <summary>
            /// Rebuilds the combined mesh of the live instances (up to 65000 vertices). Returns
            /// false, to be retried later, while the source mesh has no vertices yet.
            /// </summary>
            public bool UpdateMesh()
            {
                // Returns true (done) when the container is not attached, so the caller does not
                // retry it.
                if (Script == null || Filter == null)
                    return true;
                Vector3[] SV = Source != null ? Source.vertices : null;
                // With no source (a container freed by Close), the result is true and there is
                // nothing to retry. A source that has no vertices yet gives false, and the
                // previous mesh stays as it is.
                if (SV == null || SV.Length == 0)
                    return Source == null;
                Vector3[] SN = Source.normals;
                Vector2[] SU = Source.uv;
                int SubCount = Source.subMeshCount;
                int[][] ST = new int[SubCount][];
                for (int s = 0; s < SubCount; s++)
                    ST[s] = Source.GetTriangles(s);

                // The offset moves the source so its lowest (BOTTOM) or highest (TOP) point sits
                // at the instance position. For example, bounds min.y -0.5 with BOTTOM adds 0.5,
                // putting the base at y = 0.
                float Offset = 0;
                Bounds B = Source.bounds;
                if (Script.Alignment == GameObjectInfo.MeshAlignment.BOTTOM)
                    Offset = -B.min.y;
                else if (Script.Alignment == GameObjectInfo.MeshAlignment.TOP)
                    Offset = -B.max.y;

                List<Vector3> V = new List<Vector3>(), N = new List<Vector3>();
                List<Vector2> U = new List<Vector2>();
                List<int>[] T = new List<int>[SubCount];
                for (int s = 0; s < SubCount; s++)
                    T[s] = new List<int>();
                // The cap is checked before each copy, so only whole copies fit. A 300-vertex
                // source gives 216 copies (64800 vertices), because a 217th would reach 65100;
                // later instances are left out of this mesh.
                for (int i = 0; i < Instances.Count && V.Count + SV.Length <= 65000; i++)
                {
                    BatchingInstance I = Instances.array[i];
                    if (I.Index == 65535)
                        continue;
                    // For quads only the yaw is kept, so they stay upright whatever rotation the
                    // instance has.
                    Quaternion R = Script.IsQuad ? Quaternion.Euler(0, I.Rotation.eulerAngles.y, 0) : I.Rotation;
                    int First = V.Count;
                    for (int v = 0; v < SV.Length; v++)
                    {
                        Vector3 P = SV[v];
                        P.y += Offset;
                        // Each vertex is offset, then scaled, then rotated, then moved by the
                        // instance position. Positions are relative to Script.Position, where the
                        // object is placed below.
                        V.Add(I.Position + R * (P * I.Scale));
                        // Falls back to an up normal and a zero UV when the source arrays do not
                        // match its vertex count.
                        N.Add(SN != null && SN.Length == SV.Length ? R * SN[v] : Vector3.up);
                        U.Add(SU != null && SU.Length == SV.Length ? SU[v] : Vector2.zero);
                    }
                    // Indices are shifted by First, the copy's base vertex. For example, the
                    // second copy of a 300-vertex mesh adds 300 to every index.
                    for (int s = 0; s < SubCount; s++)
                        for (int t = 0; t < ST[s].Length; t++)
                            T[s].Add(First + ST[s][t]);
                }

                Mesh M = Filter.sharedMesh;
                if (M == null)
                    Filter.sharedMesh = M = new Mesh();
                // The old data is cleared first so the new vertex count and triangles replace it,
                // with vertices assigned before the triangles that index them.
                M.Clear(false);
                M.vertices = V.ToArray();
                M.normals = N.ToArray();
                M.uv = U.ToArray();
                M.subMeshCount = SubCount;
                for (int s = 0; s < SubCount; s++)
                    M.SetTriangles(T[s].ToArray(), s);
                M.RecalculateBounds();

                Filter.transform.position = Script.Position;
                Renderer.sharedMaterials = Materials;
                // The renderer is hidden when no live instance contributed any vertices.
                Renderer.enabled = V.Count != 0;
                Renderer.shadowCastingMode = (Script.State & MeshDataStates.CAST_SHADOW) != 0 ? ShadowCastingMode.On : ShadowCastingMode.Off;
                Renderer.receiveShadows = (Script.State & MeshDataStates.RECEIVE_SHADOW) != 0;
                return true;
            }
        }

        public GameObjectInfo.MeshAlignment Alignment;
        public Vector3 Position;
        public bool IsQuad;
        public MeshDataStates State;
        public BatchingContainer[] Containers = new BatchingContainer[0];
        /// <summary>
        /// 255 means no current container. Because Containers never exceeds 255 entries, an
        /// AddInstance that picks up 255 always fails its bounds check.
        /// </summary>
        private byte Current = 255;

        /// <summary>
        /// Finds or makes the container of this mesh and makes it the current one.
        /// </summary>
        public void SetMesh(string Name, Mesh Source, Material[] Materials)
        {
            // First looks for a container with the same source; otherwise it remembers the first
            // one freed by Close (Source null).
            int Free = -1;
            for (int i = 0; i < Containers.Length; i++)
            {
                if (Containers[i].Source == Source)
                {
                    Containers[i].Materials = Materials;
                    Current = (byte)i;
                    return;
                }
                if (Free < 0 && Containers[i].Source == null)
                    Free = i;
            }
            if (Free < 0)
            {
                // At 255 containers the call does nothing, and Current keeps its previous value.
                if (Containers.Length >= 255)
                    return;
                Free = Containers.Length;
                System.Array.Resize(ref Containers, Free + 1);
                BatchingContainer C = new BatchingContainer();
                // Each container gets its own child object, so each has its own filter, renderer
                // and materials.
                GameObject G = new GameObject();
                G.transform.parent = transform;
                C.Filter = G.AddComponent<MeshFilter>();
                C.Renderer = G.AddComponent<MeshRenderer>();
                Containers[Free] = C;
            }
            BatchingContainer Container = Containers[Free];
            Container.Script = this;
            Container.Source = Source;
            Container.Materials = Materials;
            Container.Filter.gameObject.name = Name;
            Current = (byte)Free;
        }

        /// <summary>
        /// Adds the instance to its container (the current one if it has none yet). False when it
        /// is already in or there is no container.
        /// </summary>
        public bool AddInstance(ref BatchingInstance Instance)
        {
            // The current container is assigned before the checks, so the instance keeps it even
            // when the add is refused.
            if (Instance.ContainerIndex == 255)
                Instance.ContainerIndex = Current;
            // An Index other than 65535 means the instance is already in a slot.
            if (Instance.ContainerIndex >= Containers.Length || Instance.Index != 65535)
                return false;
            BatchingContainer C = Containers[Instance.ContainerIndex];
            // A freed slot is filled before the array grows. The stale copy in that slot is
            // overwritten.
            if (C.FreeSlots.Count != 0)
            {
                Instance.Index = C.FreeSlots.Pop();
                C.Instances.array[Instance.Index] = Instance;
            }
            else
            {
                // Slot numbers stop at 65534, because Index is a ushort and 65535 is the marker
                // for no slot.
                if (C.Instances.Count >= 65535)
                    return false;
                Instance.Index = (ushort)C.Instances.Count;
                C.Instances.Add(Instance);
            }
            return true;
        }

        /// <summary>
        /// Takes the instance out of its container; returns that container, or null when the
        /// instance was not in one. The instance keeps its container for a later AddInstance.
        /// </summary>
        public BatchingContainer RemoveInstance(ref BatchingInstance Instance)
        {
            if (Instance.Index == 65535 || Instance.ContainerIndex >= Containers.Length)
                return null;
            BatchingContainer C = Containers[Instance.ContainerIndex];
            // Marks the stored copy so UpdateMesh skips it, then resets the caller's copy. No
            // rebuild happens here; the returned container tells the caller which one to rebuild.
            C.Instances.array[Instance.Index].Index = 65535;
            C.FreeSlots.Push(Instance.Index);
            Instance.Index = 65535;
            return C;
        }

        /// <summary>
        /// Empties every container but keeps its child object and mesh; Source null lets SetMesh
        /// reuse it. Each renderer stays hidden until a later UpdateMesh.
        /// </summary>
        public override void Close(bool Remove)
        {
            for (int i = 0; i < Containers.Length; i++)
            {
                Containers[i].Instances.Clear();
                Containers[i].FreeSlots.Clear();
                Containers[i].Source = null;
                Containers[i].Renderer.enabled = false;
            }
            Current = 255;
            base.Close(Remove);
        }
    }
}
