// Stand-in for DOTween Pro's DOTweenAnimation (DG.Tweening): a component whose tween is built from its fields when played by id.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;
using UnityEngine.Events;

namespace DG.Tweening
{
    /// <summary>
    /// Has far fewer values than DOTween's Ease, whose first value is Unset, so the same name maps
    /// to a different number here.
    /// </summary>
    public enum Ease
    {
        Linear,
        InSine,
        OutSine,
        InOutSine,
        InQuad,
        OutQuad,
        InOutQuad,
        InCubic,
        OutCubic,
        InOutCubic,
        InBack,
        OutBack
    }

    public class DOTweenAnimation : MonoBehaviour
    {
        static readonly List<DOTweenAnimation> awake = new List<DOTweenAnimation>();

        public string id;
        public DOTweenAnimationType animationType;
        public float duration = 1f;
        public float delay;
        public Ease easeType = Ease.OutQuad;
        public Vector3 endValueV3;
        public bool isRelative;
        public UnityEvent onComplete = new UnityEvent();
        Tween tween;

        void Awake()
        {
            awake.Add(this);
        }

        void OnDestroy()
        {
            awake.Remove(this);
            tween?.Kill();
        }

        // Plays every awake animation with this id; each tween reads its end value when played.
        public void DOPlayAllById(string id)
        {
            awake.RemoveAll(a => a == null);
            foreach (DOTweenAnimation a in awake.ToArray())
            {
                if (a.id == id)
                {
                    a.Play();
                }
            }
        }

        /// <summary>
        /// Each play kills the running tween and builds a new one from the transform's current
        /// value, so a finished animation plays again. DOTween's play by id does not restart a
        /// tween that has already completed.
        /// </summary>
        void Play()
        {
            tween?.Kill();
            Transform t = transform;
            Vector3 end = endValueV3;
            tween = TweenRunner.Run(this, duration, delay, easeType, () =>
            {
                Vector3 from;
                Action<Vector3> set;
                switch (animationType)
                {
                    case DOTweenAnimationType.Move: from = t.position; set = v => t.position = v; break;
                    case DOTweenAnimationType.LocalMove: from = t.localPosition; set = v => t.localPosition = v; break;
                    case DOTweenAnimationType.Rotate: from = t.eulerAngles; set = v => t.eulerAngles = v; break;
                    case DOTweenAnimationType.LocalRotate: from = t.localEulerAngles; set = v => t.localEulerAngles = v; break;
                    default: from = t.localScale; set = v => t.localScale = v; break;
                }
                Vector3 to = isRelative ? from + end : end;
                if (!isRelative && (animationType == DOTweenAnimationType.Rotate || animationType == DOTweenAnimationType.LocalRotate))
                {
                    to = from + new Vector3(Mathf.DeltaAngle(from.x, to.x), Mathf.DeltaAngle(from.y, to.y), Mathf.DeltaAngle(from.z, to.z));
                }
                return p => set(Vector3.LerpUnclamped(from, to, p));
            }, () => onComplete?.Invoke());
        }
    }
}
