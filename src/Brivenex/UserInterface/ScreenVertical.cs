/*
 * Vertical screen anchor; None is 0, the default.
 */
using UnityEngine;

namespace Brivenex.UserInterface
{
    public enum ScreenVertical
    {
        None,
        Top,
        Center,
        Bottom
    }
}
