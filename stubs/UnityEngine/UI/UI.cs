// Stand-in for UnityEngine (engine not on this machine): UnityEngine.UI graphics that src uses (state only, nothing drawn).
namespace UnityEngine.UI
{
    public class RawImage : MonoBehaviour
    {
        public Texture texture;
    }
}
