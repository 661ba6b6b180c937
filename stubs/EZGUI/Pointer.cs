// Stand-in for EZ GUI (AnB Software, not on this machine): pointer events, delegate types, keyboard focus.
public struct POINTER_INFO
{
    public enum INPUT_EVENT
    {
        MOVE,
        PRESS,
        DRAG,
        RELEASE,
        TAP,
        MOVE_OFF,
        RELEASE_OFF
    }

    public INPUT_EVENT evt;
}

public delegate void EZInputDelegate(ref POINTER_INFO ptr);

public delegate void EZKeyboardCommitDelegate(IKeyFocusable control);

public interface IKeyFocusable
{
    string Content { get; }
}
