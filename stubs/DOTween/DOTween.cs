// Stand-in for DOTween (DG.Tweening): tweens that move their values over the engine stand-in's
// frames (Time.deltaTime), sequences, loops, easing, OnComplete, Kill/DOKill. Only what the game calls.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease { Linear, InBack, OutQuad, InOutSine, OutElastic }

    public abstract class Tween
    {
        internal object target;
        internal float duration, elapsed, amp = 1.70158f;
        internal int loops = 1, loop;
        internal Ease ease = Ease.OutQuad;
        internal bool completed, killed;
        internal TweenCallback onComplete;

        internal float Full => loops < 0 ? float.PositiveInfinity : duration * Math.Max(loops, 1);

        // Sets one loop's local time; false when a target is gone.
        internal abstract bool Set(float t);
        internal abstract bool Rewind();

        // Moves to time p counted from the first loop's start; false when a target is gone.
        internal bool Goto(float p)
        {
            bool end = p >= Full || duration <= 0;
            int l = end ? Math.Max(loops, 1) - 1 : (int)(p / duration);
            if (l > loop)
            {
                if (!Set(duration) || !Rewind()) return false;
                loop = l;
            }
            if (!Set(end ? duration : p - l * duration)) return false;
            if (end && !completed)
            {
                completed = true;
                onComplete?.Invoke();
            }
            return true;
        }

        public void Kill()
        {
            if (killed) return;
            killed = true;
            DOTween.tweens.Remove(this);
        }
    }

    public class Tweener : Tween
    {
        internal Func<Action<float>> setup;
        Action<float> apply;

        internal override bool Set(float t)
        {
            if (target is Object o && o == null) return false;
            apply ??= setup();
            apply(Eval(duration > 0 ? t / duration : 1));
            return true;
        }

        internal override bool Rewind()
        {
            loop = 0;
            completed = false;
            return apply == null || Set(0);
        }

        float Eval(float x)
        {
            switch (ease)
            {
                case Ease.Linear: return x;
                case Ease.InBack: return x * x * ((amp + 1) * x - amp);
                case Ease.InOutSine: return -0.5f * ((float)Math.Cos(Math.PI * x) - 1);
                case Ease.OutElastic:
                    if (x <= 0 || x >= 1) return x;
                    float a = amp, p = 0.3f, s = p / 4;
                    if (a < 1) a = 1; else s = p / (2 * (float)Math.PI) * (float)Math.Asin(1 / a);
                    return a * (float)Math.Pow(2, -10 * x) * (float)Math.Sin((x - s) * 2 * Math.PI / p) + 1;
                default: return -x * (x - 2);
            }
        }
    }

    public class Sequence : Tween
    {
        readonly List<KeyValuePair<float, Tween>> items = new List<KeyValuePair<float, Tween>>();

        public Sequence Append(Tween t)
        {
            DOTween.tweens.Remove(t);
            items.Add(new KeyValuePair<float, Tween>(duration, t));
            duration += t.Full;
            return this;
        }

        public Sequence AppendInterval(float interval) { duration += interval; return this; }

        internal override bool Set(float t)
        {
            foreach (var it in items)
                if (t >= it.Key && !it.Value.Goto(t - it.Key)) return false;
            return true;
        }

        internal override bool Rewind()
        {
            loop = 0;
            completed = false;
            for (int i = items.Count - 1; i >= 0; i--)
                if (!items[i].Value.Rewind()) return false;
            return true;
        }
    }

    public static class DOTween
    {
        internal static readonly List<Tween> tweens = new List<Tween>();
        static Runner runner;

        public static Sequence Sequence() => Add(new Sequence { ease = Ease.Linear });

        internal static T Add<T>(T t) where T : Tween
        {
            // A new runner means the scene was cleared: tweens of the old scene are dropped.
            if (runner == null)
            {
                tweens.Clear();
                runner = new GameObject("[DOTween]").AddComponent<Runner>();
            }
            tweens.Add(t);
            return t;
        }

        internal static Tweener To<T>(Object target, Func<T> get, Action<T> set, T end, float duration, Func<T, T, float, T> lerp)
        {
            return Add(new Tweener
            {
                target = target,
                duration = duration,
                setup = () => { T start = get(); return f => set(lerp(start, end, f)); }
            });
        }

        internal static void Update(float dt)
        {
            foreach (var t in tweens.ToArray())
            {
                if (t.killed) continue;
                t.elapsed += dt;
                if (!t.Goto(t.elapsed) || t.completed) t.Kill();
            }
        }

        internal static void Kill(object target)
        {
            foreach (var t in tweens.ToArray())
                if (!t.killed && t.target == target) t.Kill();
        }
    }

    class Runner : MonoBehaviour
    {
        void Update() => DOTween.Update(Time.deltaTime);
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
        public static T SetEase<T>(this T t, Ease ease, float overshoot) where T : Tween { t.ease = ease; t.amp = overshoot; return t; }
        public static T SetLoops<T>(this T t, int loops) where T : Tween { t.loops = loops; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
    }

    public static class ShortcutExtensions
    {
        static Vector3 V(Vector3 a, Vector3 b, float f) => a + (b - a) * f;
        static float F(float a, float b, float f) => a + (b - a) * f;
        static Color C(Color a, Color b, float f) => a + (b - a) * f;

        public static Tweener DOLocalMove(this Transform t, Vector3 end, float duration)
            => DOTween.To(t, () => t.localPosition, v => t.localPosition = v, end, duration, V);

        public static Tweener DOLocalMoveX(this Transform t, float end, float duration)
            => DOTween.To(t, () => t.localPosition.x, x => t.localPosition = new Vector3(x, t.localPosition.y, t.localPosition.z), end, duration, F);

        public static Tweener DOLocalMoveY(this Transform t, float end, float duration)
            => DOTween.To(t, () => t.localPosition.y, y => t.localPosition = new Vector3(t.localPosition.x, y, t.localPosition.z), end, duration, F);

        public static Tweener DOScale(this Transform t, Vector3 end, float duration)
            => DOTween.To(t, () => t.localScale, v => t.localScale = v, end, duration, V);

        public static Tweener DORotateQuaternion(this Transform t, Quaternion end, float duration)
            => DOTween.To(t, () => t.rotation, q => t.rotation = q, end, duration, Quaternion.Slerp);

        public static Tweener DOFade(this CanvasGroup g, float end, float duration)
            => DOTween.To(g, () => g.alpha, a => g.alpha = a, end, duration, F);

        public static Tweener DOFade(this Graphic g, float end, float duration)
            => DOTween.To(g, () => g.color.a, a => { Color c = g.color; c.a = a; g.color = c; }, end, duration, F);

        public static Tweener DOColor(this Graphic g, Color end, float duration)
            => DOTween.To(g, () => g.color, c => g.color = c, end, duration, C);

        public static Tweener DOFillAmount(this Image i, float end, float duration)
            => DOTween.To(i, () => i.fillAmount, f => i.fillAmount = f, end, duration, F);

        public static Tweener DOValue(this Slider s, float end, float duration)
            => DOTween.To(s, () => s.value, v => s.value = v, end, duration, F);

        /// <summary>
        /// The complete argument is ignored and nothing is returned, unlike DOTween, where complete
        /// true first sends the tweens to their end, firing OnComplete, and the number of tweens
        /// killed is returned.
        /// </summary>
        public static void DOKill(this Component target, bool complete = false) => DOTween.Kill(target);
    }
}
