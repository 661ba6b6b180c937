/*
 * How an element is sized: not at all, scaled, or fit to screen.
 */
using UnityEngine;

namespace Brivenex.UserInterface
{
    public enum Adjustment
    {
        None,
        Scale,
        FitToScreen
    }
}
