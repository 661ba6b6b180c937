// Stand-in for UnityEngine (engine not on this machine): WWW for file:// reads only (done at once).
using System.IO;

namespace UnityEngine
{
    /// <summary>
    /// Unreadable image data gives a solid red 8x8 texture here, not Unity's question-mark image.
    /// </summary>
    public class WWW : CustomYieldInstruction
    {
        readonly byte[] m_Bytes;

        public WWW(string url)
        {
            string path = url.StartsWith("file://") ? url.Substring(7) : url;
            m_Bytes = File.Exists(path) ? File.ReadAllBytes(path) : new byte[0];
        }

        public override bool keepWaiting { get { return false; } }

        public Texture2D texture
        {
            get
            {
                Texture2D t = new Texture2D(2, 2);
                if (!t.LoadImage(m_Bytes))
                {
                    t.Resize(8, 8);
                    for (int i = 0; i < 64; i++)
                    {
                        t.SetPixel(i % 8, i / 8, new Color(1f, 0f, 0f, 1f));
                    }
                }
                return t;
            }
        }
    }
}
