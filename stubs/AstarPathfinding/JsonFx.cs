// Stand-in for A* Pathfinding Project's bundled JsonFx (asset not on this machine): src only imports the namespace; reading hands on to System.Text.Json.
using System.Text.Json;

namespace Pathfinding.Serialization.JsonFx
{
    public static class JsonReader
    {
        public static T Deserialize<T>(string json)
        {
            return JsonSerializer.Deserialize<T>(json);
        }
    }
}
