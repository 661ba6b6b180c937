// Stand-in for EZ GUI (AnB Software, not on this machine): buttons, toggles, sliders, list items, text field, progress bar.
using UnityEngine;

public class UIButton : AutoSpriteControlBase
{
    public enum CONTROL_STATE
    {
        NORMAL,
        OVER,
        ACTIVE,
        DISABLED
    }

    /// <summary>
    /// Nothing here moves a control to DISABLED when it is switched off, whereas EZ GUI's button
    /// shows its disabled state when its control is disabled.
    /// </summary>
    public CONTROL_STATE controlState { get; private set; }

    public void SetControlState(CONTROL_STATE s) => controlState = s;

    protected override void After(POINTER_INFO.INPUT_EVENT evt)
    {
        if (controlIsEnabled)
        {
            switch (evt)
            {
                case POINTER_INFO.INPUT_EVENT.PRESS:
                case POINTER_INFO.INPUT_EVENT.DRAG:
                    SetControlState(CONTROL_STATE.ACTIVE);
                    break;
                case POINTER_INFO.INPUT_EVENT.MOVE_OFF:
                case POINTER_INFO.INPUT_EVENT.RELEASE_OFF:
                    SetControlState(CONTROL_STATE.NORMAL);
                    break;
                default:
                    SetControlState(CONTROL_STATE.OVER);
                    break;
            }
        }
        base.After(evt);
    }
}

public class UIScrollKnob : UIButton
{
}

public class UIListItem : UIButton
{
}

public class UIListItemContainer : AutoSpriteControlBase
{
}

public class UIStateToggleBtn : AutoSpriteControlBase
{
    public int stateCount = 2;

    protected override void Before(POINTER_INFO.INPUT_EVENT evt)
    {
        if (evt == POINTER_INFO.INPUT_EVENT.TAP)
        {
            SetState((StateNum + 1) % Mathf.Max(1, stateCount));
        }
    }
}

public class UISlider : AutoSpriteControlBase
{
    [SerializeField]
    float m_value;
    UIScrollKnob knob;

    public float Value
    {
        get => m_value;
        // Only the number changes here, whereas EZ GUI's slider also moves its knob to the new
        // value.
        set => m_value = Mathf.Clamp01(value);
    }

    public UIScrollKnob GetKnob()
    {
        if (knob == null)
        {
            knob = GetComponentInChildren<UIScrollKnob>();
        }
        if (knob == null)
        {
            knob = new GameObject(name + " - Knob").AddComponent<UIScrollKnob>();
            knob.transform.SetParent(transform, false);
        }
        return knob;
    }

    // Host: a pointer drags the knob to value (0..1) and lets go; the method is told of the change.
    public void HostClick(float value)
    {
        if (PointerOver())
        {
            Send(POINTER_INFO.INPUT_EVENT.PRESS);
            float old = m_value;
            Value = value;
            if (m_value != old)
            {
                Call(scriptWithMethodToInvoke, methodToInvoke, this);
            }
            Send(POINTER_INFO.INPUT_EVENT.TAP);
        }
    }

    protected override void After(POINTER_INFO.INPUT_EVENT evt)
    {
    }
}

public class UIProgressBar : AutoSpriteControlBase
{
    [SerializeField]
    float m_value;

    public float Value
    {
        get => m_value;
        // Only the number is kept here, whereas EZ GUI's progress bar also sizes its filled sprite
        // to show it.
        set => m_value = Mathf.Clamp01(value);
    }
}

public class UITextField : AutoSpriteControlBase, IKeyFocusable
{
    public string text = "";
    public int insertionPoint;
    EZKeyboardCommitDelegate commit;

    public string Content => text;

    public void AddCommitDelegate(EZKeyboardCommitDelegate del) => commit += del;

    internal void Type(string input)
    {
        foreach (char c in input)
        {
            insertionPoint = Mathf.Clamp(insertionPoint, 0, text.Length);
            if (c == '\b')
            {
                if (insertionPoint > 0)
                {
                    text = text.Remove(--insertionPoint, 1);
                }
            }
            else if (c == '\n' || c == '\r')
            {
                commit?.Invoke(this);
            }
            else
            {
                text = text.Insert(insertionPoint++, c.ToString());
            }
        }
    }

    protected override void After(POINTER_INFO.INPUT_EVENT evt)
    {
        if (evt == POINTER_INFO.INPUT_EVENT.TAP)
        {
            UIManager.instance.FocusObject = this;
        }
        base.After(evt);
    }
}
