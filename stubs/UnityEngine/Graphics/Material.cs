// Stand-in for UnityEngine (engine not on this machine): Shader, Material and MaterialPropertyBlock as property maps.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();
        static readonly List<string> s_Names = new List<string>();

        internal readonly HashSet<int> properties = new HashSet<int>();

        internal Shader()
        {
            foreach (string p in new[] { "_Color", "_MainTex" })
            {
                properties.Add(PropertyToID(p));
            }
        }

        /// <summary>
        /// Any name gives a new shader here, never null, unlike Unity, which returns null for a
        /// shader it cannot find; it has only _Color and _MainTex, plus _Cutoff when the name
        /// contains Cutout.
        /// </summary>
        public static Shader Find(string name)
        {
            Shader s = new Shader();
            s.name = name;
            if (name.Contains("Cutout"))
            {
                s.properties.Add(PropertyToID("_Cutoff"));
            }
            return s;
        }

        public static int PropertyToID(string name)
        {
            lock (s_Ids)
            {
                int id;
                if (!s_Ids.TryGetValue(name, out id))
                {
                    id = s_Names.Count;
                    s_Ids[name] = id;
                    s_Names.Add(name);
                }
                return id;
            }
        }
    }

    public class MaterialPropertyBlock
    {
        internal Dictionary<int, object> values = new Dictionary<int, object>();

        public void SetFloat(string name, float value) { values[Shader.PropertyToID(name)] = value; }
        public void SetFloat(int nameID, float value) { values[nameID] = value; }
        public void SetColor(int nameID, Color value) { values[nameID] = value; }
    }

    public class Material : Object
    {
        Shader m_Shader;
        readonly Dictionary<int, object> m_Values = new Dictionary<int, object>();
        static readonly int s_Color = Shader.PropertyToID("_Color");
        static readonly int s_MainTex = Shader.PropertyToID("_MainTex");
        internal Renderer owner;

        internal Material() : this(new Shader())
        {
        }

        public Material(Shader shader)
        {
            m_Shader = shader;
        }

        public Material(Material source)
        {
            m_Shader = source.m_Shader;
            name = source.name;
            m_Values = new Dictionary<int, object>(source.m_Values);
        }

        public Shader shader
        {
            get { return m_Shader; }
            set { m_Shader = value; }
        }

        public Color color { get { return GetColor(s_Color); } set { SetColor(s_Color, value); } }
        public Texture mainTexture { get { return GetTexture(s_MainTex); } set { SetTexture(s_MainTex, value); } }

        T Get<T>(int id, T fallback)
        {
            object v;
            return m_Values.TryGetValue(id, out v) && v is T ? (T)v : fallback;
        }

        public bool HasProperty(string name) { return HasProperty(Shader.PropertyToID(name)); }
        /// <summary>
        /// A property set on the material counts here even when its shader lacks it, unlike Unity,
        /// which answers from the shader alone.
        /// </summary>
        public bool HasProperty(int nameID) { return m_Values.ContainsKey(nameID) || (m_Shader != null && m_Shader.properties.Contains(nameID)); }

        public void SetColor(string name, Color value) { SetColor(Shader.PropertyToID(name), value); }
        public void SetColor(int nameID, Color value) { m_Values[nameID] = value; }
        public Color GetColor(string name) { return GetColor(Shader.PropertyToID(name)); }
        public Color GetColor(int nameID) { return Get(nameID, nameID == s_Color ? Color.white : new Color()); }

        public void SetFloat(string name, float value) { SetFloat(Shader.PropertyToID(name), value); }
        public void SetFloat(int nameID, float value) { m_Values[nameID] = value; }
        public float GetFloat(string name) { return GetFloat(Shader.PropertyToID(name)); }
        public float GetFloat(int nameID) { return Get(nameID, 0f); }

        public void SetTexture(string name, Texture value) { SetTexture(Shader.PropertyToID(name), value); }
        public void SetTexture(int nameID, Texture value) { m_Values[nameID] = value; }
        public Texture GetTexture(string name) { return GetTexture(Shader.PropertyToID(name)); }
        public Texture GetTexture(int nameID) { return Get<Texture>(nameID, null); }

        public void SetTextureOffset(string name, Vector2 value) { m_Values[Shader.PropertyToID(name + "_ST.offset")] = value; }
    }
}
