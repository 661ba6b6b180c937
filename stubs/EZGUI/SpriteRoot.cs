// Stand-in for EZ GUI (AnB Software, not on this machine): sprite state and the control base that takes pointer input.
using System;
using System.Reflection;
using UnityEngine;

public abstract class SpriteRoot : MonoBehaviour
{
    public int StateNum { get; private set; }

    /// <summary>
    /// Only the index is stored here, whereas in EZ GUI setting a state also changes what the
    /// sprite shows.
    /// </summary>
    public void SetState(int index) => StateNum = index;

    public virtual void CopyAll(SpriteRoot s)
    {
        for (Type t = GetType(); t != typeof(SpriteRoot).BaseType; t = t.BaseType)
        {
            if (!t.IsInstanceOfType(s))
            {
                continue;
            }
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                bool setting = f.IsPublic || f.IsDefined(typeof(SerializeField));
                if (setting && !typeof(Delegate).IsAssignableFrom(f.FieldType) && !typeof(UnityEngine.Object).IsAssignableFrom(f.FieldType))
                {
                    f.SetValue(this, f.GetValue(s));
                }
            }
        }
    }
}

public abstract class AutoSpriteControlBase : SpriteRoot
{
    public bool controlIsEnabled = true;
    public MonoBehaviour scriptWithMethodToInvoke;
    public string methodToInvoke = "";
    public POINTER_INFO.INPUT_EVENT whenToInvoke = POINTER_INFO.INPUT_EVENT.TAP;
    internal UIScrollList list;
    EZInputDelegate inputDelegate;

    public int Index { get; internal set; } = -1;

    public bool selected { get; set; }

    public void AddInputDelegate(EZInputDelegate del) => inputDelegate += del;

    public UIScrollList GetScrollList() => list;

    // Host: a pointer tap (moves over the control, presses, releases on it).
    public void HostClick()
    {
        if (PointerOver())
        {
            Send(POINTER_INFO.INPUT_EVENT.PRESS);
            Send(POINTER_INFO.INPUT_EVENT.TAP);
        }
    }

    protected bool PointerOver()
    {
        UIManager ui = UIManager.instance;
        if (!controlIsEnabled || !enabled || !gameObject.activeInHierarchy || ui.blockInput)
        {
            return false;
        }
        ui.PointerOver(this);
        return true;
    }

    internal void Send(POINTER_INFO.INPUT_EVENT evt)
    {
        POINTER_INFO ptr = new POINTER_INFO { evt = evt };
        try
        {
            Before(evt);
            inputDelegate?.Invoke(ref ptr);
            After(evt);
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    protected virtual void Before(POINTER_INFO.INPUT_EVENT evt)
    {
    }

    protected virtual void After(POINTER_INFO.INPUT_EVENT evt)
    {
        if (evt == whenToInvoke)
        {
            Call(scriptWithMethodToInvoke, methodToInvoke, this);
        }
        if (evt == POINTER_INFO.INPUT_EVENT.TAP)
        {
            AutoSpriteControlBase row = list != null ? this : GetComponentInParent<UIListItemContainer>();
            if (row != null && row.list != null)
            {
                row.list.Clicked(row);
            }
        }
    }

    // Calls the named method on the script, with the argument when the method takes one of its type.
    internal static void Call(MonoBehaviour script, string method, object arg)
    {
        if (script == null || string.IsNullOrEmpty(method))
        {
            return;
        }
        MethodInfo found = null;
        object[] args = null;
        for (Type t = script.GetType(); t != null; t = t.BaseType)
        {
            foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (m.Name != method)
                {
                    continue;
                }
                ParameterInfo[] ps = m.GetParameters();
                if (ps.Length == 1 && ps[0].ParameterType.IsInstanceOfType(arg))
                {
                    found = m;
                    args = new[] { arg };
                }
                else if (ps.Length == 0 && found == null)
                {
                    found = m;
                }
            }
        }
        if (found == null)
        {
            Debug.LogError("EZ GUI: " + script.GetType().Name + " has no method " + method);
            return;
        }
        try
        {
            found.Invoke(script, BindingFlags.DoNotWrapExceptions, null, args, null);
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }
}
