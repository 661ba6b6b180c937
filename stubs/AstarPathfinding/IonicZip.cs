// Stand-in for A* Pathfinding Project's bundled DotNetZip (asset not on this machine): src only imports the namespace; extraction hands on to System.IO.Compression.
namespace Pathfinding.Ionic.Zip
{
    public static class ZipFile
    {
        public static void ExtractAll(string zipPath, string directory)
        {
            System.IO.Compression.ZipFile.ExtractToDirectory(zipPath, directory, true);
        }
    }
}
