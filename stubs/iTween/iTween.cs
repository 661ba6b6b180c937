// Stand-in for iTween (global): MoveTo, ScaleTo and ScaleFrom run over frames on a component added to the target.
using System;
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
    public enum EaseType
    {
        linear,
        easeInBack,
        easeOutBack,
        easeInOutSine
    }

    bool scale, orient, started, done;
    Vector3 from, to;
    float time, speed, delay, elapsed;
    EaseType ease;
    string axis, onComplete;
    GameObject completeTarget;

    public static void MoveTo(GameObject target, Hashtable args)
    {
        Launch(target, args, false);
    }

    public static void ScaleTo(GameObject target, Hashtable args)
    {
        Launch(target, args, true);
    }

    // The given scale is applied at once and the tween returns to the scale the object had.
    public static void ScaleFrom(GameObject target, Hashtable args)
    {
        Vector3 original = target.transform.localScale;
        target.transform.localScale = (Vector3)args["scale"];
        Hashtable back = new Hashtable(args);
        back["scale"] = original;
        Launch(target, back, true);
    }

    // Arguments are read now (callers reuse the table); a new tween stops the target's running tween of the same kind.
    static void Launch(GameObject target, Hashtable args, bool scale)
    {
        foreach (iTween running in target.GetComponents<iTween>())
        {
            if (running.scale == scale && !running.done)
            {
                running.done = true;
                Destroy(running);
            }
        }
        iTween tw = target.AddComponent<iTween>();
        tw.scale = scale;
        tw.to = (Vector3)args[scale ? "scale" : "position"];
        tw.time = args.ContainsKey("time") ? Convert.ToSingle(args["time"]) : 1f;
        tw.speed = args.ContainsKey("speed") ? Convert.ToSingle(args["speed"]) : 0f;
        tw.delay = args.ContainsKey("delay") ? Convert.ToSingle(args["delay"]) : 0f;
        // With no easetype given, this stub eases linearly, while iTween's default ease type is
        // easeOutExpo.
        tw.ease = args.ContainsKey("easetype") ? (EaseType)args["easetype"] : EaseType.linear;
        tw.orient = args.ContainsKey("orienttopath") && (bool)args["orienttopath"];
        tw.axis = args["axis"] as string;
        // This stub never reads an oncompleteparams entry, so the completion message is sent
        // without an argument, unlike iTween, which sends that value with the message.
        tw.onComplete = args["oncomplete"] as string;
        tw.completeTarget = args["oncompletetarget"] as GameObject ?? target;
    }

    void Update()
    {
        if (done)
        {
            return;
        }
        elapsed += Time.deltaTime;
        if (elapsed < delay)
        {
            return;
        }
        Transform t = transform;
        if (!started)
        {
            started = true;
            from = scale ? t.localScale : t.position;
            if (speed > 0f)
            {
                time = Vector3.Distance(from, to) / speed;
            }
        }
        float p = time > 0f ? (elapsed - delay) / time : 1f;
        if (p >= 0.9999f)
        {
            p = 1f;
        }
        Vector3 v = Vector3.LerpUnclamped(from, to, Evaluate(ease, p));
        if (scale)
        {
            t.localScale = v;
        }
        else
        {
            if (orient)
            {
                Orient(t, v - t.position);
            }
            t.position = v;
        }
        if (p < 1f)
        {
            return;
        }
        done = true;
        if (onComplete != null && completeTarget != null)
        {
            completeTarget.SendMessage(onComplete, SendMessageOptions.DontRequireReceiver);
        }
        Destroy(this);
    }

    // Faces the direction of travel; with an axis only that Euler angle turns.
    void Orient(Transform t, Vector3 dir)
    {
        int i = axis == "x" ? 0 : axis == "y" ? 1 : axis == "z" ? 2 : -1;
        if (i == 1)
        {
            dir.y = 0f;
        }
        if (dir.sqrMagnitude < 1e-10f)
        {
            return;
        }
        Quaternion look = Quaternion.LookRotation(dir);
        if (i < 0)
        {
            t.rotation = look;
            return;
        }
        Vector3 e = t.eulerAngles;
        e[i] = look.eulerAngles[i];
        t.eulerAngles = e;
    }

    static float Evaluate(EaseType ease, float t)
    {
        const float c1 = 1.70158f, c3 = c1 + 1f;
        float u = t - 1f;
        switch (ease)
        {
            case EaseType.easeInBack: return c3 * t * t * t - c1 * t * t;
            case EaseType.easeOutBack: return 1f + c3 * u * u * u + c1 * u * u;
            case EaseType.easeInOutSine: return -(Mathf.Cos(Mathf.PI * t) - 1f) / 2f;
            default: return t;
        }
    }
}
