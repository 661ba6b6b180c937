namespace TerrainEngine
{
    /// <summary>
    /// Mesh data that also carries a fade-property code per submesh (Properties). With EraseDatas
    /// off, Clear keeps the arrays so a pooled instance can refill them.
    /// </summary>
    public class PropertiesMeshDatas : CompleteMeshData
    {
        public byte[] Properties;
        public bool EraseDatas = true;

        public override void Clear()
        {
            Properties = null;
            if (EraseDatas)
                base.Clear();
            else
                States = 0;
        }
    }
}
