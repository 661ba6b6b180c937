/*
 * Groups the sub-scripts attached to a terrain object into containers keyed by a script hash code,
 * each container owning a pooled "SubScriptContainer" child GameObject parented under this
 * object's transform. AddSubScript finds or creates the container, then refills a null slot or
 * appends, while RemoveSubScript nulls the matching slot instead of shrinking the list, so every
 * lookup and loop skips null entries. CanClose asks each live sub-script whether the chunk may
 * close. Close runs CloseSubScripts, which closes every live sub-script, empties the lists and
 * hands the container objects back to the pool. Containers stays null until the first container is
 * created.
 */
using UnityEngine;
namespace TerrainEngine
{
    public class ITerrainScript : MonoBehaviour
    {
        public class SubScriptsContainer
        {
            /// <summary>
            /// Scans from the highest index, so the last slot matching both the sub-script hash
            /// code and the tag wins; returns null when the Scripts list was never allocated.
            /// </summary>
            public TerrainSubScript GetSubscriptByTag(int SubScript, int Tag)
            {
                if (Scripts == null)
                    return null;

                for (int i = Scripts.Count - 1; i >= 0; i--)
                {
                    if (Scripts.array[i] != null && Scripts.array[i].SubScriptHashCode == SubScript && Scripts.array[i].Tag == Tag)
                    {
                        return Scripts.array[i];
                    }
                }
                return null;
            }
            /// <summary>
            /// Gets the sub script.
            /// </summary>
            /// <returns>The sub script.</returns>
            /// <param name="SubScriptHashCode">Sub script hash code.</param>
            /// <typeparam name="T">The 1st type parameter.</typeparam>
            public T GetSubScript<T>(int SubScriptHashCode) where T : TerrainSubScript
            {
                // Unlike GetSubscriptByTag there is no null check on Scripts; containers built by
                // GetContainer always get a list. The "as T" cast yields null when the match is
                // not a T.
                for (int Id = Scripts.Count - 1; Id >= 0; Id--)
                {
                    if (Scripts.array[Id] != null && Scripts.array[Id].SubScriptHashCode == SubScriptHashCode)
                    {
                        return Scripts.array[Id] as T;
                    }
                }
                return null;
            }

            public Transform TR;
            public int ScriptHashCode;
            public FList<TerrainSubScript> Scripts;
        }
        public FList<SubScriptsContainer> Containers;
        public virtual void Close()
        {
            CloseSubScripts();
        }

        public virtual bool CanClose()
        {
            // No container ever created means nothing can refuse, so closing is allowed.
            if (Containers == null)
                return true;
            SubScriptsContainer Container = null;
            for (int ContainerId = 0; ContainerId < Containers.Count; ContainerId++)
            {
                Container = Containers.array[ContainerId];
                for (int Id = Container.Scripts.Count - 1; Id >= 0; Id--)
                {
                    // The first live sub-script that refuses stops the scan; null slots left by
                    // RemoveSubScript are skipped.
                    if (Container.Scripts.array[Id] != null && Container.Scripts.array[Id].CanCloseChunk() == false)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        public SubScriptsContainer GetContainer(int ScriptHashCode, bool Create)
        {
            if (Containers != null)
            {
                for (int Id = Containers.Count - 1; Id >= 0; Id--)
                {
                    if (Containers.array[Id].ScriptHashCode == ScriptHashCode)
                        return Containers.array[Id];
                }
            }
            // Only reached when no container carries this hash code; with Create false the caller
            // gets null.
            if (Create)
            {
                if (Containers == null)
                    Containers = new FList<SubScriptsContainer>(2);

                // A pooled object is reused when the pool returns one, otherwise a new one is
                // made; either way it is parented here so it follows this object.
                GameObject G = GameObjectPool.GetGameObject("SubScriptContainer");
                if (G == null)
                {
                    G = new GameObject("SubScriptContainer");
                }
                SubScriptsContainer Sub = new SubScriptsContainer();
                Sub.ScriptHashCode = ScriptHashCode;
                Sub.Scripts = new FList<TerrainSubScript>(2);
                Sub.TR = G.transform;
                Sub.TR.parent = transform;
               
                Containers.Add(Sub);
                return Sub;
            }
            return null;
        }

        /// <summary>
        /// Gets the sub script.
        /// </summary>
        /// <returns>The sub script.</returns>
        /// <param name="SubScriptHashCode">Sub script hash code.</param>
        /// <typeparam name="T">The 1st type parameter.</typeparam>
        public T GetSubScript<T>(int ScriptHashCode, int SubScriptHashCode) where T : TerrainSubScript
        {
            SubScriptsContainer Container = GetContainer(ScriptHashCode, false);
            if (Container == null)
                return null;
            
            for (int Id = Container.Scripts.Count - 1; Id >= 0; Id--)
            {
                // The ScriptHashCode test on the sub-script repeats the container key, since
                // AddSubScript files each sub-script under its own ScriptHashCode.
                if (Container.Scripts.array[Id] != null && Container.Scripts.array[Id].SubScriptHashCode == SubScriptHashCode && Container.Scripts.array[Id].ScriptHashCode == ScriptHashCode)
                {
                    return Container.Scripts.array[Id] as T;
                }
            }
            return null;
        }
        /// <summary>
        /// Adds the sub script.
        /// </summary>
        /// <param name="Obj">Object.</param>
        public void AddSubScript(TerrainSubScript Obj)
        {
            SubScriptsContainer Container = GetContainer(Obj.ScriptHashCode, true);

            // The null slot with the highest index is refilled first, so holes left by
            // RemoveSubScript are reused before the list grows.
            for (int i = Container.Scripts.Count - 1; i >= 0; i--)
            {
                if (Container.Scripts.array[i] == null)
                {
                    Container.Scripts.array[i] = Obj;
                    return;
                }
            }
            Container.Scripts.Add(Obj);
        }
        public void RemoveSubScript(int ScriptHashCode, int SubScriptHashCode, bool Remove)
        {
            // With Remove false the call does nothing.
            if (Remove)
            {
                SubScriptsContainer Container = GetContainer(ScriptHashCode, false);
                if (Container == null)
                    return;
                for (int i = Container.Scripts.Count - 1; i >= 0; i--)
                {
                    if (Container.Scripts.array[i] != null && Container.Scripts.array[i].SubScriptHashCode == SubScriptHashCode && Container.Scripts.array[i].ScriptHashCode == ScriptHashCode)
                    {
                        // Nulling rather than removing keeps the other entries' indices stable;
                        // only the first match found from the end is cleared.
                        Container.Scripts.array[i] = null;
                        return;
                    }
                }
            }           
        }
        /// <summary>
        /// remove all SubScripts from the object
        /// </summary>
        public void CloseSubScripts()
        {
            if (Containers == null)
                return;
            SubScriptsContainer Container = null;
            for (int ContainerId = 0; ContainerId < Containers.Count; ContainerId++)
            {
                Container = Containers.array[ContainerId];
                for (int i = Container.Scripts.Count - 1; i >= 0; i--)
                {
                    if (Container.Scripts.array[i] != null)
                    {
                        // Passes false to each sub-script's Close.
                        Container.Scripts.array[i].Close(false);
                    }
                }
                Container.Scripts.Clear();
                // The container object goes back to the pool under the same name GetContainer asks
                // for, so a later container can reuse it.
                GameObjectPool.CloseGameObject("SubScriptContainer", Container.TR.gameObject);
            }
            // The list object itself is kept, so GetContainer will build fresh containers after a
            // close.
            Containers.Clear();
        }
    }
}
