// Stand-in for TextMesh Pro (TMPro): src only imports the namespace; the text component holds nothing it reads.
using UnityEngine;

namespace TMPro
{
    public class TextMeshPro : MonoBehaviour
    {
    }
}
