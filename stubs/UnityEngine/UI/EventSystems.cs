// Stand-in for UnityEngine (engine not on this machine): UnityEngine.EventSystems (src only imports the namespace).
namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
    }
}
