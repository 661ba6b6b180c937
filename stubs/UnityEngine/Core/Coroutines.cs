// Stand-in for UnityEngine (engine not on this machine): coroutines, yield instructions, Invoke scheduling.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Coroutines are kept on one list: Start runs a routine to its first yield at once, and what
    /// it yields decides which of EngineHost's phases (fixed step, update or end of frame) resumes
    /// it, with any other value, null included, waiting one frame. A yielded IEnumerator runs as a
    /// child coroutine whose end resumes its parent, and a coroutine ends when its owner is
    /// destroyed or its GameObject is inactive. Invoke calls sit on a second list with a due time
    /// and are called by name after Update.
    /// </summary>
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_Owner;
        internal IEnumerator m_Routine;
        internal string m_Name;
        internal bool m_Done;
        internal int m_Kind, m_Frame, m_Pass;
        internal double m_Until;
        internal object m_Wait;
        internal Coroutine m_Parent;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly double m_Until;
        public WaitForSecondsRealtime(float time) { m_Until = Time.s_Unscaled + time; }
        public override bool keepWaiting => Time.s_Unscaled < m_Until - 1e-5;
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting => !m_Predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitWhile(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting => m_Predicate();
    }

    public class AsyncOperation : YieldInstruction
    {
        internal bool m_Done;
        internal float m_Progress;

        public bool isDone => m_Done;
        public float progress => m_Done ? 1f : m_Progress;
        public bool allowSceneActivation { get; set; } = true;
        public int priority { get; set; }
        public event Action<AsyncOperation> completed;

        internal void Finish()
        {
            m_Done = true;
            completed?.Invoke(this);
        }
    }

    internal static class Coroutines
    {
        internal const int Update = 0, Fixed = 1, EndOfFrame = 2, Seconds = 3, Nested = 4, Async = 5;
        static readonly List<Coroutine> s_All = new List<Coroutine>();
        static int s_Pass;

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string name)
        {
            if (routine == null) throw new NullReferenceException("StartCoroutine: routine is null");
            if (!owner.m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { m_Owner = owner, m_Routine = routine, m_Name = name };
            s_All.Add(c);
            Advance(c);
            return c;
        }

        static void Advance(Coroutine c)
        {
            bool more;
            try
            {
                more = c.m_Routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                more = false;
            }
            if (c.m_Done) return;
            if (!more)
            {
                c.m_Done = true;
                Coroutine p = c.m_Parent;
                if (p != null && !p.m_Done && p.m_Wait == c && Alive(p)) Advance(p);
                return;
            }
            c.m_Kind = Update;
            c.m_Frame = Time.frameCount;
            c.m_Pass = s_Pass;
            c.m_Wait = null;
            switch (c.m_Routine.Current)
            {
                case WaitForSeconds w:
                    c.m_Kind = Seconds;
                    c.m_Until = Time.s_Time + w.m_Seconds;
                    break;
                case WaitForFixedUpdate _:
                    c.m_Kind = Fixed;
                    break;
                case WaitForEndOfFrame _:
                    c.m_Kind = EndOfFrame;
                    break;
                case AsyncOperation op:
                    c.m_Kind = Async;
                    c.m_Wait = op;
                    break;
                case Coroutine n:
                    WaitOn(c, n);
                    break;
                case IEnumerator e:
                    WaitOn(c, Start(c.m_Owner, e, null));
                    break;
            }
        }

        static void WaitOn(Coroutine c, Coroutine n)
        {
            if (n == null || n.m_Done) return;
            c.m_Kind = Nested;
            c.m_Wait = n;
            n.m_Parent = c;
        }

        static bool Alive(Coroutine c) => !c.m_Owner.m_Destroyed && c.m_Owner.m_GameObject.activeInHierarchy;

        internal static void Resume(int phase)
        {
            s_Pass++;
            foreach (Coroutine c in s_All.ToArray())
            {
                if (c.m_Done || c.m_Pass == s_Pass) continue;
                if (!Alive(c))
                {
                    c.m_Done = true;
                    continue;
                }
                bool ready = phase switch
                {
                    Fixed => c.m_Kind == Fixed,
                    EndOfFrame => c.m_Kind == EndOfFrame,
                    _ => c.m_Frame < Time.frameCount && (c.m_Kind == Update || c.m_Kind == Seconds && Time.s_Time >= c.m_Until - 1e-5)
                        || c.m_Kind == Async && ((AsyncOperation)c.m_Wait).isDone
                };
                if (ready) Advance(c);
            }
        }

        internal static void Stop(MonoBehaviour owner, Predicate<Coroutine> match)
        {
            foreach (Coroutine c in s_All)
                if (ReferenceEquals(c.m_Owner, owner) && match(c)) c.m_Done = true;
        }

        internal static void Stop(GameObject go)
        {
            foreach (Coroutine c in s_All)
                if (ReferenceEquals(c.m_Owner.m_GameObject, go)) c.m_Done = true;
        }

        internal static void Compact() => s_All.RemoveAll(c => c.m_Done);
        internal static void Clear() => s_All.Clear();
    }

    internal static class Invocations
    {
        sealed class Call
        {
            public MonoBehaviour Owner;
            public string Name;
            public double Due;
            public float Rate;
            public bool Done;
        }

        static readonly List<Call> s_All = new List<Call>();

        internal static void Add(MonoBehaviour owner, string name, float time, float rate) =>
            s_All.Add(new Call { Owner = owner, Name = name, Due = Time.s_Time + time, Rate = rate });

        internal static void Cancel(MonoBehaviour owner, string name)
        {
            foreach (Call c in s_All)
                if (ReferenceEquals(c.Owner, owner) && (name == null || c.Name == name)) c.Done = true;
        }

        internal static bool Pending(MonoBehaviour owner, string name) =>
            s_All.Exists(c => !c.Done && ReferenceEquals(c.Owner, owner) && (name == null || c.Name == name));

        internal static void Run()
        {
            foreach (Call c in s_All.ToArray())
            {
                if (c.Done || c.Due > Time.s_Time + 1e-5) continue;
                if (c.Owner.m_Destroyed)
                {
                    c.Done = true;
                    continue;
                }
                if (c.Rate > 0f) c.Due += c.Rate;
                else c.Done = true;
                var m = Messages.Find(c.Owner.GetType(), c.Name, null);
                if (m == null) Debug.LogError("Trying to Invoke method: " + c.Owner.GetType().Name + "." + c.Name + " couldn't be called.");
                else Messages.Invoke(m, c.Owner, null);
            }
            s_All.RemoveAll(c => c.Done);
        }

        internal static void Clear() => s_All.Clear();
    }
}
