/// <summary>
/// What an edit does to a voxel. SEND_EVENTS, ChangeTexture and WorldFlame change no voxel and
/// only raise the edit events.
/// </summary>
public enum VoxelModificationType : byte
{
    SET_TYPE,
    SET_VOLUME,
    ADD_VOLUME,
    REMOVE_VOLUME,
    REMOVE_VOLUME_IF_TYPE,
    SET_TYPE_SET_VOLUME,
    SET_TYPE_ADD_VOLUME,
    SET_TYPE_REMOVE_VOLUME,
    SEND_EVENTS,
    ChangeTexture,
    WorldFlame
}
