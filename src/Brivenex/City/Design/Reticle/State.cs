/*
 * Design reticle modes; NONE, value 0, is the default, then foundation, walls, items, paint.
 */
using UnityEngine;

namespace Brivenex.City.Design.Reticle
{
    public enum State
    {
        NONE,
        FOUNDATION,
        WALLS,
        ITEMS,
        PAINT
    }
}
