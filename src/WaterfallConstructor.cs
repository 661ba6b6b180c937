/*
 * Keeps the waterfall particle objects for one chunk in step with the cascade points found during
 * each fluid flow. Register collects points with a Y-axis angle. Update then drops waterfalls that
 * have no point within MinWaterFallDistance, queues new ones for points with no waterfall nearby,
 * and clears the points. Creation finishes later in OnParticleCreated, so CreatedPoints stops two
 * close points from both spawning within one update. Clear queues the removal of every waterfall.
 */
using TerrainEngine;
using System.Collections.Generic;
using UnityEngine;

public class WaterfallConstructor : IPoolable
{
    public FluidMarchingConstructor Constructor;
    public List<KeyValuePair<Vector3,GameObject>> Waterfalls = new List<KeyValuePair<Vector3, GameObject>>();
    public List<KeyValuePair<Vector3, float>> Points = new List<KeyValuePair<Vector3, float>>();
    public List<Vector3> CreatedPoints = new List<Vector3>();

    public WaterfallConstructor(FluidMarchingConstructor Constructor)
    {
        this.Constructor = Constructor;
    }

    public void Register(FluidTempBlock Fluid, float Orientation)
    {
        if (Fluid != null && Fluid.Block != null)
        {
            Points.Add(new KeyValuePair<Vector3, float>(Fluid.Block.GetWorldPosition((int)Fluid.x, (int)Fluid.y, (int)Fluid.z, false),Orientation));
        }
    }

    /// <summary>
    /// For example, with a distance of 4, a waterfall at (0,0,0) stays if a point at (0,3,0) was
    /// registered and is removed if the nearest point is at (0,5,0).
    /// </summary>
    public void Update(FluidMarchingConstructor Constructor)
    {
        lock (Waterfalls)
        {
            int i = 0;
            while (i < Waterfalls.Count)
            {
                if (!HasNearPoint(Waterfalls[i].Key))
                {
                    GameObjectPoolRemoveAction Go = Constructor.RemoveCascadePool.GetData<GameObjectPoolRemoveAction>();
                    Go.Init(Constructor.WaterfallPool, Waterfalls[i].Value);
                    ActionProcessor.AddToUnity(Go);
                    Waterfalls.RemoveAt(i);
                    continue;
                }
                i++;
            }
            foreach (KeyValuePair<Vector3, float> Pt in Points)
            {
                if (!HasNear(Pt.Key))
                {
                    Create(Constructor, Pt.Key, Pt.Value);
                }
            }
        }
        // Points are cleared after each update, so every flow has to register them again.
        Clean();
    }

    public void Clean()
    {
        CreatedPoints.Clear();
        Points.Clear();
    }

    public override void Clear()
    {
        Clean();
        for (int i = 0; i < Waterfalls.Count; i++)
        {
            GameObjectPoolRemoveAction Go = Constructor.RemoveCascadePool.GetData<GameObjectPoolRemoveAction>();
            Go.Init(Constructor.WaterfallPool,Waterfalls[i].Value);
            ActionProcessor.AddToUnity(Go);
        }
        Waterfalls.Clear();
    }

    public void RemoveCascade(GameObject Go)
    {
    }

    public bool HasNearPoint(Vector3 position)
    {
        foreach (KeyValuePair<Vector3, float> P in Points)
        {
            if (Vector3.Distance(position, P.Key) <= Constructor.MinWaterFallDistance)
                return true;
        }
        return false;
    }

    public bool HasNear(Vector3 P)
    {
        foreach (KeyValuePair<Vector3, GameObject> i in Waterfalls)
        {
            if (Vector3.Distance(i.Key, P) <= Constructor.MinWaterFallDistance)
                return true;
        }
        foreach (var i in CreatedPoints)
        {
            if (Vector3.Distance(i, P) <= Constructor.MinWaterFallDistance)
                return true;
        }
        return false;
    }

    public void Create(FluidMarchingConstructor Constructor, Vector3 P, float Orientation)
    {
        CreateGameObjectAction Particles = Constructor.FluidPool.GetData<CreateGameObjectAction>();
        // The orientation is applied in degrees about the Y axis, and WaterfallPool is passed as
        // the pool id.
        Particles.Init(Constructor.WaterfallParticles,P, Quaternion.Euler(0,Orientation,0), Vector3.one, 0, true,Constructor.WaterfallPool);
        Particles.OnEnd = OnParticleCreated;
        ActionProcessor.AddToUnity(Particles);
        // Records the position as pending until OnParticleCreated adds the object.
        CreatedPoints.Add(Particles.Position);
    }

    public void OnParticleCreated(CreateGameObjectAction Action)
    {
        // The lock matches the one in Update, because this callback fills the same list.
        lock(Waterfalls)
        {
            Waterfalls.Add(new KeyValuePair<Vector3, GameObject>(Action.Position, Action.CreatedObject));
        }
    }
}
