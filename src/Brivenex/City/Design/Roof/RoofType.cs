/*
 * The roof shapes available; HIPPED is 0 and the default.
 */
namespace Brivenex.City.Design.Roof
{
    public enum RoofType
    {
        HIPPED,
        MANSARD,
        GABLED,
        LEAN_TO,
        SAWTOOTH,
        BARREL,
        STEEPLE
    }
}
