// Stand-in for A* Pathfinding Project's bundled Poly2Tri (asset not on this machine): src only imports the namespace and triangulates nothing through it.
namespace Pathfinding.Poly2Tri
{
    public class PolygonPoint
    {
        public double X;
        public double Y;

        public PolygonPoint(double x, double y)
        {
            X = x;
            Y = y;
        }
    }
}
