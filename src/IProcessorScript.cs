/*
 * Child component that, while enabled, registers with the IBlockProcessor on its parent transform
 * so it receives that processor's OnFlushEvent calls.
 */
using System;
using TerrainEngine;
using UnityEngine;

public class IProcessorScript : MonoBehaviour
{
    public IBlockProcessor Processor;

    public IProcessorScript()
        : base()
    {
    }

    void OnEnable()
    {
        if (base.transform.parent != null)
        {
            // Only the direct parent is searched; with no parent, any Processor set in the
            // inspector is kept.
            this.Processor = base.transform.parent.GetComponent<IBlockProcessor>();
        }
        if (this.Processor != null)
        {
            this.Processor.AddScript(this);
            return;
        }
        Debug.LogError(String.Concat(new object[]{
            "Can not add script ",
            base.name,
            ", no Processor parent"
        }));
        // Disabling triggers OnDisable, which finds Processor null and removes nothing.
        base.enabled = false;
    }

    void OnDisable()
    {
        if (this.Processor != null)
        {
            this.Processor.RemoveScript(this);
        }
    }

    public virtual void OnFlushEvent(ITerrainBlock Block, ICustomTerrainData Datas, IObjectBaseInformations CurrentInfo, Int32 Current, Int32 New, Int32 x, Int32 y, Int32 z)
    {
    }
}
