/*
 * Server plugin that passes each newly created TerrainDatas to every processor of the manager, in
 * list order, through OnBlockDataCreate.
 */
using UnityEngine;

using TerrainEngine;

public class TerrainManagerServerPluging : IServerPlugin
{
    public TerrainManager Manager;

    public TerrainManagerServerPluging(TerrainManager Manager)
    {
        this.Manager = Manager;
    }

    public override void OnTerrainDataCreate(TerrainDatas Data)
    {
        for (int i = 0; i < Manager.Processors.Count; i++)
        {
            Manager.Processors[i].OnBlockDataCreate(Data);
        }
    }
}
