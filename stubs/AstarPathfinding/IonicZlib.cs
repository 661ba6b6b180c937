// Stand-in for A* Pathfinding Project's bundled Zlib (asset not on this machine): src only imports the namespace; GZipStream is System.IO.Compression's.
using System.IO;
using System.IO.Compression;

namespace Pathfinding.Ionic.Zlib
{
    public class GZipStream : System.IO.Compression.GZipStream
    {
        public GZipStream(Stream stream, CompressionMode mode) : base(stream, mode)
        {
        }
    }
}
