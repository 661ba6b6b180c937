// Stand-in for PRISM's camera effect component (namespace PrismEffects): nothing is drawn, so it holds nothing.
using UnityEngine;

namespace PrismEffects
{
    public class PrismEffects : MonoBehaviour
    {
    }
}
