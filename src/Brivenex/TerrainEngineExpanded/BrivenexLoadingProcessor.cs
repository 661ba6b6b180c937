/*
 * Raises inspector-configured events during the first load. One fires at start, one the first time
 * all terrain has loaded, and one when DataManager signals that the load is complete, after which
 * the handler unsubscribes itself.
 */
using UnityEngine;
using UnityEngine.Events;
using Brivenex.Data;

namespace Brivenex.TerrainEngineExpanded {
    [AddComponentMenu("TerrainEngine/Processors/First Loading Actions")]
    public class BrivenexLoadingProcessor : IBlockProcessor {

        public UnityEvent m_OnLoadingStart;
        public UnityEvent m_OnTerrainLoaded;
        public UnityEvent m_OnGameLoaded;

        /// <summary>
        /// Cleared by the first OnAllTerrainLoaded, so later terrain reloads do not fire
        /// m_OnTerrainLoaded again.
        /// </summary>
        public bool FirstLoading = true;

        public override void OnStart() {

            DataManager.LoadComplete += LoadComplete;

            // GetPersistentEventCount counts only listeners set in the inspector. Listeners added
            // at runtime with AddListener do not make an event fire here.
            if (m_OnLoadingStart != null && m_OnLoadingStart.GetPersistentEventCount() > 0)
                m_OnLoadingStart.Invoke();
        }

        public override void OnAllTerrainLoaded() {
            if (FirstLoading) {
                FirstLoading = false;
                if (m_OnTerrainLoaded != null && m_OnTerrainLoaded.GetPersistentEventCount() > 0)
                    m_OnTerrainLoaded.Invoke();
            }
        }

        public void LoadComplete() {
            if (m_OnGameLoaded != null && m_OnGameLoaded.GetPersistentEventCount() > 0)
                m_OnGameLoaded.Invoke();

            // Removing the handler after the first call means m_OnGameLoaded fires at most once
            // for each subscription made in OnStart.
            DataManager.LoadComplete -= LoadComplete;
        }
    }
}
