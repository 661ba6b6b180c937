/*
 * Processor that fires ActiveDisableContainer groups at three moments: when the terrain starts,
 * once when all terrain first finishes loading, and per object when the block holding that object
 * finishes loading. Each LocalTerrainLoadedEvent has a Called flag so it fires at most once,
 * whichever path reaches it first. After the first full load, Update keeps ticking the completion
 * container every frame.
 */
using System;
using System.Collections.Generic;
using TerrainEngine;
using UnityEngine;

[AddComponentMenu("TerrainEngine/Processors/First Loading Actions")]
public class OnFirstLoadingProcessor : IBlockProcessor
{
    /// <summary>
    /// Cleared by the first OnAllTerrainLoaded, so later calls to it do nothing.
    /// </summary>
    public bool FirstLoading = true;

    public ActiveDisableContainer OnLoadingStart;

    public ActiveDisableContainer OnCompleteTerrainLoaded;

    public List<LocalTerrainLoadedEvent> OnLocalTerrainLoaded;

    public OnFirstLoadingProcessor()
        : base()
    {
    }

    public override void OnStart()
    {
        this.OnLoadingStart.Call();
    }

    public override void OnAllTerrainLoaded()
    {
        if (this.FirstLoading)
        {
            this.FirstLoading = false;
            this.OnCompleteTerrainLoaded.Call();
            // Any local event whose block had not yet loaded is fired here regardless of where its
            // object is.
            foreach (OnFirstLoadingProcessor.LocalTerrainLoadedEvent onLocalTerrainLoaded in this.OnLocalTerrainLoaded)
            {
                if (onLocalTerrainLoaded.Called)
                {
                    continue;
                }
                onLocalTerrainLoaded.OnTerrainLoaded.Call();
                onLocalTerrainLoaded.Called = true;
            }
        }
    }

    public override void OnTerrainLoadingDone(TerrainEngine.TerrainBlock Terrain)
    {
        if (this.OnLocalTerrainLoaded == null)
        {
            return;
        }
        foreach (OnFirstLoadingProcessor.LocalTerrainLoadedEvent onLocalTerrainLoaded in this.OnLocalTerrainLoaded)
        {
            if (onLocalTerrainLoaded.Called)
            {
                continue;
            }
            if (onLocalTerrainLoaded.Object == null)
            {
                UnityEngine.Debug.LogError("NULL Object OnFirstLoadingProcessor");
                continue;
            }
            // The object's world position is mapped to a block position; events belonging to other
            // blocks wait for their own block or for the full load.
            if (TerrainManager.Instance.Informations.GetBlockFromWorldPosition(onLocalTerrainLoaded.Object.transform.position) != Terrain.LocalPosition)
            {
                continue;
            }
            onLocalTerrainLoaded.OnTerrainLoaded.Call();
            onLocalTerrainLoaded.Called = true;
        }
    }

    private void Update()
    {
        if (!this.FirstLoading)
        {
            this.OnCompleteTerrainLoaded.Update();
        }
    }

    [Serializable]
    public class LocalTerrainLoadedEvent
    {
        public TerrainObject Object;

        public ActiveDisableContainer OnTerrainLoaded;

        public Boolean Called;

        public LocalTerrainLoadedEvent()
            : base()
        {
        }

        /// <summary>
        /// Builds a container whose GoToInvertState list holds the object's own GameObject.
        /// </summary>
        public LocalTerrainLoadedEvent(TerrainObject Object)
        {
            this.Object = Object;
            this.OnTerrainLoaded = new ActiveDisableContainer();
            this.OnTerrainLoaded.GoToInvertState = new List<GameObject>();
            this.OnTerrainLoaded.GoToInvertState.Add(Object.gameObject);
        }
    }
}
