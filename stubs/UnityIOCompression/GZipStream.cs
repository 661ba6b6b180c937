// Stand-in for Unity.IO.Compression (GZip for Unity): hands on to System.IO.Compression.
using System.IO;

namespace Unity.IO.Compression
{
    public enum CompressionMode
    {
        Decompress,
        Compress
    }

    public class GZipStream : System.IO.Compression.GZipStream
    {
        public GZipStream(Stream stream, CompressionMode mode, bool leaveOpen = false)
            : base(stream, mode == CompressionMode.Compress ? System.IO.Compression.CompressionMode.Compress : System.IO.Compression.CompressionMode.Decompress, leaveOpen)
        {
        }

        // Fills the buffer unless the stream ends, as the callers expect of one Read.
        public override int Read(byte[] buffer, int offset, int count)
        {
            int total = 0;
            for (int n; total < count && (n = base.Read(buffer, offset + total, count - total)) > 0; total += n)
            {
            }
            return total;
        }
    }
}
