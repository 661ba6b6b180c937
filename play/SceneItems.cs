/*
 * SceneItems.Build finds the CharacterSpawner root among the scene roots and adds BodyClips to its
 * Buildanaut template. Each frame BodyClips reads the body animator's current state, looks it up
 * in a static clip table, and replays that clip's timed events through Raise and its sounds
 * through SendMessage, timed from when the state was entered. When no listed clip is playing it
 * paces footsteps from the animator's speed instead.
 */
using System.Collections.Generic;
using UnityEngine;
using AnimatorBehaviour = Brivenex.Player.AnimatorBehaviour;
using Player = Brivenex.Player.Player;

/// <summary>
/// Items and tools in the game scene. The body's animator controller is art: BodyClips stands in
/// for its clips, raising their events through the player's dispatcher (Player.Animator.AnimationEvent).
/// </summary>
public static class SceneItems
{
    public static void Build(List<GameObject> Roots)
    {
        foreach (GameObject Root in Roots)
            if (Root.name == "CharacterSpawner")
                Root.transform.Find("Buildanaut").gameObject.AddComponent<BodyClips>();
    }
}

/// <summary>
/// The clip-event receiver on the body: when the body's animator enters a state listed here, the
/// state's events fire at their times and the animator returns to Locomotion at the clip's end. A
/// looping state (the laser) holds while LoopAnimation is set, then plays its closing events. The
/// clips' sound events (tool hits, jump and land) go to the body's receivers by name
/// (CharacterAudio), and while the body walks on the ground each stride sends Footstep.
/// </summary>
public class BodyClips : MonoBehaviour
{
    class Clip
    {
        public float Length;
        /// <summary>
        /// Events must be in time order: Update walks them with one cursor and stops at the first
        /// that is not yet due.
        /// </summary>
        public (float At, AnimatorBehaviour Event)[] Events;
        public AnimatorBehaviour[] Close = new AnimatorBehaviour[0];
        /// <summary>
        /// Defaults to empty, so clips without sounds or closing events skip those loops.
        /// </summary>
        public (float At, string Message)[] Sounds = new (float, string)[0];
    }

    const AnimatorBehaviour Lock = AnimatorBehaviour.LockControl, Unlock = AnimatorBehaviour.UnlockControl;

    /// <summary>
    /// Use(1.5f, 1.1f, "HammerHit") locks control at 0, vibrates and sends HammerHit at 1.1, and
    /// unlocks at 1.5, the clip's end.
    /// </summary>
    static Clip Use(float Length, float Hit, string Sound) => new Clip { Length = Length, Events = new[] { (0f, Lock), (Hit, AnimatorBehaviour.VibrateMedium), (Length, Unlock) }, Sounds = new[] { (Hit, Sound) } };

    /// <summary>
    /// Hide shifts every step after the first three; Jackhammer(0.5f) hides the current tool at
    /// 0.1, equips the jackhammer at 0.7 and unlocks at 3.5, while Hide 0 performs the action at
    /// 0.1 instead.
    /// </summary>
    static Clip Jackhammer(float Hide) => new Clip
    {
        Length = Hide + 3f,
        Events = new[] { (0f, Lock), (0f, AnimatorBehaviour.HideActionBar), (0.1f, Hide > 0 ? AnimatorBehaviour.HideTool : AnimatorBehaviour.PerformAction),
            (Hide + 0.2f, AnimatorBehaviour.EquipJackhammer), (Hide + 0.8f, AnimatorBehaviour.JackhammerEffect), (Hide + 1.4f, AnimatorBehaviour.JackhammerEffect),
            (Hide + 2f, AnimatorBehaviour.JackhammerDestroy), (Hide + 2.6f, AnimatorBehaviour.HideJackhammer), (Hide + 2.9f, AnimatorBehaviour.DisplayActionBar), (Hide + 3f, Unlock) },
        Sounds = new[] { (Hide + 0.8f, "ToggleJackhammerSound_ON"), (Hide + 2.2f, "ToggleJackhammerSound_OFF") }
    };

    static readonly Dictionary<string, Clip> Clips = new Dictionary<string, Clip>
    {
        ["Buildanaut.Equip.UnequipToEmpty.Start"] = new Clip { Length = 1f, Events = new[] { (0f, AnimatorBehaviour.HideActionBar), (0.1f, AnimatorBehaviour.UnequipTool), (0.7f, AnimatorBehaviour.EquipTool), (0.9f, AnimatorBehaviour.DisplayActionBar), (1f, AnimatorBehaviour.CompleteEquip) } },
        ["Buildanaut.Equip.EmptyToEquip.Start"] = new Clip { Length = 0.8f, Events = new[] { (0f, AnimatorBehaviour.HideActionBar), (0.3f, AnimatorBehaviour.EquipTool), (0.7f, AnimatorBehaviour.DisplayActionBar), (0.8f, AnimatorBehaviour.CompleteEquip) } },
        ["Buildanaut.Equip.UnequipToEquip.Start"] = new Clip { Length = 1.4f, Events = new[] { (0f, AnimatorBehaviour.HideActionBar), (0.1f, AnimatorBehaviour.UnequipTool), (0.8f, AnimatorBehaviour.EquipTool), (1.3f, AnimatorBehaviour.DisplayActionBar), (1.4f, AnimatorBehaviour.CompleteEquip) } },
        ["Buildanaut.Equipment.Hammer.Start"] = Use(1.5f, 1.1f, "HammerHit"),
        ["Buildanaut.Equipment.Axe.Start"] = Use(0.8f, 0.4f, "AxeHit"),
        ["Buildanaut.Equipment.Pickaxe.Start"] = Use(2f, 1.6f, "PickaxeHit"),
        ["Buildanaut.Equipment.LaserLevel.Start"] = new Clip { Length = 0.8f, Events = new[] { (0f, AnimatorBehaviour.HideActionBar), (0.3f, AnimatorBehaviour.SetUpLaser), (0.6f, AnimatorBehaviour.DropLaser) }, Close = new[] { AnimatorBehaviour.PickUpLaser, AnimatorBehaviour.TakeDownLaser } },
        ["Buildanaut.Equipment.Jackhammer.FromEmpty.Equip"] = Jackhammer(0f),
        ["Buildanaut.Equipment.Jackhammer.FromTool.HideCurrent"] = Jackhammer(0.5f),
        ["Jump.Jump"] = new Clip { Length = 0.6f, Events = new[] { (0.15f, AnimatorBehaviour.Jump), (0.6f, AnimatorBehaviour.Land) }, Sounds = new[] { (0.15f, "Jump"), (0.6f, "Land") } },
    };

    static readonly int LoopAnimation = Animator.StringToHash("LoopAnimation");
    static readonly int MovementSpeed = Animator.StringToHash("MovementSpeed"), Grounded = Animator.StringToHash("Grounded");

    /// <summary>
    /// Looked up lazily on the first Update, not in Awake.
    /// </summary>
    Animator Body;
    string State;
    Clip Playing;
    /// <summary>
    /// Time0 is when the current clip's state was entered; NextStep is the earliest time of the
    /// next footstep.
    /// </summary>
    float Time0, NextStep;
    /// <summary>
    /// Cursors into Playing.Events and Playing.Sounds; both reset on each state entry.
    /// </summary>
    int Next, NextSound;

    void Update()
    {
        if (Body == null)
            Body = GetComponent<Animator>();
        AnimatorStateInfo Info = Body.GetCurrentAnimatorStateInfo(0);
        // Staying in the same state keeps Time0 and the cursors, so each event fires once per
        // entry.
        if (State == null || !Info.IsName(State))
        {
            State = null;
            Playing = null;
            foreach (KeyValuePair<string, Clip> Pair in Clips)
                if (Info.IsName(Pair.Key))
                {
                    State = Pair.Key;
                    Playing = Pair.Value;
                    Time0 = Time.time;
                    Next = NextSound = 0;
                }
        }
        if (Playing == null)
        {
            // MovementSpeed is the squared ground speed: a stride of about 1.2 units.
            float Speed = Body.GetFloat(MovementSpeed);
            if (Speed > 0.05f && Body.GetBool(Grounded) && Time.time >= NextStep)
            {
                // A squared speed of 1.44 gives a speed of 1.2 and a step every 1 s; 0.36 gives
                // one every 2 s.
                NextStep = Time.time + 1.2f / Mathf.Sqrt(Speed);
                SendMessage("Footstep", SendMessageOptions.DontRequireReceiver);
            }
            return;
        }
        float At = Time.time - Time0;
        while (Next < Playing.Events.Length && Playing.Events[Next].At <= At)
            Raise(Playing.Events[Next++].Event);
        for (; NextSound < Playing.Sounds.Length && Playing.Sounds[NextSound].At <= At; NextSound++)
            SendMessage(Playing.Sounds[NextSound].Message, Playing.Sounds[NextSound].Message == "Land" ? (object)0 : null, SendMessageOptions.DontRequireReceiver);
        // Ends only after the length has passed and all events fired; a clip with Close events
        // also holds while LoopAnimation is true, since && binds before ||.
        if (At < Playing.Length || Next < Playing.Events.Length || Playing.Close.Length > 0 && Body.GetBool(LoopAnimation))
            return;
        foreach (AnimatorBehaviour Event in Playing.Close)
            Raise(Event);
        Playing = null;
        // Clearing State makes the next frame rescan the table, so entering the same state again
        // restarts the clip.
        State = null;
        // Playing Locomotion makes the animator leave the state instead of lingering in it after
        // its events are spent.
        Body.Play("Locomotion");
    }

    static void Raise(AnimatorBehaviour Event)
    {
        // Events raised while no Player instance exists are dropped, and the cursors still advance
        // past them.
        if (Player.Instance != null)
            Player.Instance.Animator.AnimationEvent(Event);
    }
}
