/// <summary>
/// Where a step of a terrain edit runs: on the Unity thread, on one worker, spread over all
/// workers, or inline in the caller.
/// </summary>
public enum TerrainThreads : byte
{
    UNITY,
    THREAD,
    ALL_THREADS,
    INSTANT
}
