// Stands in for DOTween (DG.Tweening): shortcut tweens on transforms, run over the frames by a runner
// component on the target, with ease and OnComplete.
using System;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening.Core;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease
    {
        Unset, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic,
        InQuart, OutQuart, InOutQuart, InQuint, OutQuint, InOutQuint, InExpo, OutExpo, InOutExpo,
        InCirc, OutCirc, InOutCirc, InElastic, OutElastic, InOutElastic, InBack, OutBack, InOutBack,
        InBounce, OutBounce, InOutBounce
    }

    public class Tween
    {
        internal float duration;
        internal float elapsed;
        internal bool started;
        internal Ease ease = Ease.OutQuad;
        internal Func<Action<float>> begin;
        internal Action<float> apply;
        internal TweenCallback onComplete;

        // Advances by one frame; true when the tween is done.
        internal bool Step(float dt)
        {
            if (!started)
            {
                started = true;
                apply = begin();
            }
            elapsed += dt;
            float p = duration > 0f ? Mathf.Clamp01(elapsed / duration) : 1f;
            // InBack, OutElastic, InOutBounce and the other curves that Easing does not know run
            // linearly here, where DOTween overshoots or bounces for them.
            apply(Easing.Evaluate(ease.ToString(), p));
            if (p < 1f)
            {
                return false;
            }
            if (onComplete != null)
            {
                onComplete();
            }
            return true;
        }
    }

    public class Tweener : Tween
    {
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }
    }

    public static class ShortcutExtensions
    {
        /// <summary>
        /// snapping is ignored here and in the two anchor shortcuts below; in DOTween, true rounds
        /// the tweened values to whole numbers.
        /// </summary>
        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            return DOTweenRunner.Add(target, duration, () =>
            {
                Vector2 a = target.anchoredPosition;
                return e => target.anchoredPosition = a + (endValue - a) * e;
            });
        }

        public static Tweener DOAnchorMin(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            return DOTweenRunner.Add(target, duration, () =>
            {
                Vector2 a = target.anchorMin;
                return e => target.anchorMin = a + (endValue - a) * e;
            });
        }

        public static Tweener DOAnchorMax(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            return DOTweenRunner.Add(target, duration, () =>
            {
                Vector2 a = target.anchorMax;
                return e => target.anchorMax = a + (endValue - a) * e;
            });
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return DOTweenRunner.Add(target, duration, () =>
            {
                Vector3 a = target.localScale;
                Vector3 b = new Vector3(endValue, endValue, endValue);
                return e => target.localScale = a + (b - a) * e;
            });
        }
    }

    // Runs the tweens of one GameObject each frame; the tweens go with the object.
    public class DOTweenRunner : MonoBehaviour
    {
        private List<Tween> theTweens = new List<Tween>();

        internal static Tweener Add(Component target, float duration, Func<Action<float>> begin)
        {
            DOTweenRunner runner = target.GetComponent<DOTweenRunner>();
            if (runner == null)
            {
                runner = target.gameObject.AddComponent<DOTweenRunner>();
            }
            Tweener tween = new Tweener { duration = duration, begin = begin };
            runner.theTweens.Add(tween);
            return tween;
        }

        /// <summary>
        /// Update does not run while the object or this runner is inactive, so its tweens pause,
        /// unlike DOTween, whose own updater keeps tweening targets that are inactive.
        /// </summary>
        void Update()
        {
            foreach (Tween tween in theTweens.ToArray())
            {
                if (tween.Step(Time.deltaTime))
                {
                    theTweens.Remove(tween);
                }
            }
        }
    }
}
