// Stand-in for EZ GUI (AnB Software, not on this machine): the UI manager's input lock, pointer, keyboard focus and text entry.
using UnityEngine;

public class UIManager : MonoBehaviour
{
    static UIManager current;
    static bool hitPending;
    static bool hitThisFrame;
    AutoSpriteControlBase over;
    int locks;
    public bool blockInput;

    public static UIManager instance
    {
        get
        {
            EngineHost.FrameStart -= Tick;
            EngineHost.FrameStart += Tick;
            if (current == null)
            {
                current = FindObjectOfType<UIManager>();
            }
            if (current == null)
            {
                current = new GameObject("UIManager").AddComponent<UIManager>();
            }
            return current;
        }
    }

    static void Tick()
    {
        hitThisFrame = hitPending;
        hitPending = false;
    }

    public IKeyFocusable FocusObject { get; set; }

    public bool AllowInput() => !blockInput;

    public bool DidAnyPointerHitUI() => hitThisFrame || hitPending;

    public void LockInput()
    {
        locks++;
        blockInput = true;
    }

    public void UnlockInput()
    {
        if (locks > 0 && --locks == 0)
        {
            blockInput = false;
        }
    }

    public void ForcedUnlock()
    {
        locks = 0;
        blockInput = false;
    }

    public void ProcessInput(UITextField field, string input) => field.Type(input);

    public void Backspace(UITextField field, string input) => field.Type("\b");

    public void SetInsertionPointRight(UITextField field) => field.insertionPoint = Mathf.Min(field.insertionPoint + 1, field.text.Length);

    public void SetInsertionPointLeft(UITextField field) => field.insertionPoint = Mathf.Max(field.insertionPoint - 1, 0);

    public void SetInsertionPointStart(UITextField field) => field.insertionPoint = 0;

    public void SetInsertionPointEnd(UITextField field) => field.insertionPoint = field.text.Length;

    // The pointer (moved by a host click) leaves the control it was over and enters this one.
    internal void PointerOver(AutoSpriteControlBase control)
    {
        hitPending = true;
        if (over != control)
        {
            if (over != null)
            {
                over.Send(POINTER_INFO.INPUT_EVENT.MOVE_OFF);
            }
            over = control;
            control.Send(POINTER_INFO.INPUT_EVENT.MOVE);
        }
    }
}
