// Stand-in for DOTween (DG.Tweening) and UniTask's ToUniTask for a tween: tweens that EngineHost's
// frame loop moves from their start value to their end value. Written for this project from the
// game's calls; the eases are approximations. Not DOTween's code.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public enum Ease { InOutSine, InQuad, OutQuad, InCubic, OutCubic, InBack, OutBack }
    public enum LoopType { Restart, Yoyo }
    public enum RotateMode { Fast, LocalAxisAdd }
    public delegate void TweenCallback();
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    /// <summary>
    /// A timed change; position 0 is its start value and 1 its end value.
    /// </summary>
    public abstract class Tween
    {
        internal object target;
        internal float duration;
        internal int loops = 1;
        internal LoopType loopType;
        internal bool unscaled;
        internal float elapsed;
        internal bool active = true;
        internal bool completed;
        internal TweenCallback onComplete;
        internal Action finished;

        internal abstract void Evaluate(float position);

        // A yoyo with an even loop count ends where it started.
        private float EndPosition => loopType == LoopType.Yoyo && loops % 2 == 0 ? 0f : 1f;

        internal void Update(float deltaTime, float unscaledDeltaTime)
        {
            elapsed += unscaled ? unscaledDeltaTime : deltaTime;
            if (loops >= 0 && elapsed >= duration * loops)
            {
                Complete();
                return;
            }
            int loop = (int)(elapsed / duration);
            float position = (elapsed - loop * duration) / duration;
            Evaluate(loopType == LoopType.Yoyo && loop % 2 == 1 ? 1f - position : position);
        }

        internal void Complete()
        {
            Evaluate(EndPosition);
            completed = true;
            active = false;
            onComplete?.Invoke();
            finished?.Invoke();
        }

        public void Kill()
        {
            if (!active) return;
            active = false;
            finished?.Invoke();
        }

        public bool IsActive() => active;

        public Task AsyncWaitForCompletion()
        {
            var done = new TaskCompletionSource<bool>();
            if (!active) done.SetResult(true);
            else finished += () => done.TrySetResult(true);
            return done.Task;
        }
    }

    public abstract class Tweener : Tween
    {
        internal Ease ease = Ease.OutQuad;
    }

    /// <summary>
    /// Tweens one value of type T; the start value is read when the tween is made.
    /// </summary>
    public sealed class TweenerCore<T> : Tweener
    {
        private readonly DOSetter<T> setter;
        private readonly Func<T, T, float, T> lerp;
        private readonly T endValue;
        private T startValue;

        internal TweenerCore(object target, DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, Func<T, T, float, T> lerp)
        {
            this.target = target;
            this.setter = setter;
            this.lerp = lerp;
            this.endValue = endValue;
            this.duration = duration;
            startValue = getter();
            DOTween.Register(this);
        }

        public TweenerCore<T> From(T fromValue)
        {
            startValue = fromValue;
            setter(fromValue);
            return this;
        }

        internal override void Evaluate(float position)
            => setter(position >= 1f ? endValue : position <= 0f ? startValue : lerp(startValue, endValue, Eases.Evaluate(ease, position)));
    }

    /// <summary>
    /// Moves a transform to random offsets that shrink as it goes, then puts it back.
    /// </summary>
    internal sealed class ShakeTweener : Tweener
    {
        private static readonly System.Random random = new System.Random(7);
        private readonly Transform transform;
        private readonly Vector3 strength;
        private readonly bool fadeOut;
        private readonly Vector3 start;

        internal ShakeTweener(Transform transform, float duration, Vector3 strength, bool fadeOut)
        {
            target = this.transform = transform;
            this.duration = duration;
            this.strength = strength;
            this.fadeOut = fadeOut;
            start = transform.position;
            DOTween.Register(this);
        }

        private float Next() => (float)(random.NextDouble() * 2.0 - 1.0);

        internal override void Evaluate(float position)
        {
            if (position >= 1f)
            {
                transform.position = start;
                return;
            }
            float scale = fadeOut ? 1f - position : 1f;
            transform.position = start + new Vector3(Next() * strength.x, Next() * strength.y, Next() * strength.z) * scale;
        }
    }

    /// <summary>
    /// Plays tweens one after another (Append) or together (Join).
    /// </summary>
    public sealed class Sequence : Tween
    {
        private readonly List<(Tween tween, float start)> children = new List<(Tween, float)>();
        private float lastStart;

        internal Sequence() => DOTween.Register(this);

        public Sequence Append(Tween tween)
        {
            DOTween.Remove(tween);
            lastStart = duration;
            children.Add((tween, lastStart));
            duration += tween.duration;
            return this;
        }

        public Sequence Join(Tween tween)
        {
            DOTween.Remove(tween);
            children.Add((tween, lastStart));
            duration = Math.Max(duration, lastStart + tween.duration);
            return this;
        }

        internal override void Evaluate(float position)
        {
            float time = position * duration;
            foreach (var (tween, start) in children)
            {
                tween.Evaluate(tween.duration <= 0f ? 1f : Mathf.Clamp01((time - start) / tween.duration));
            }
        }
    }

    internal static class Eases
    {
        private const float Overshoot = 1.70158f;

        public static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.InOutSine: return -(MathF.Cos(MathF.PI * t) - 1f) / 2f;
                case Ease.InQuad: return t * t;
                case Ease.InCubic: return t * t * t;
                case Ease.OutCubic: return 1f - (1f - t) * (1f - t) * (1f - t);
                case Ease.InBack: return t * t * ((Overshoot + 1f) * t - Overshoot);
                case Ease.OutBack: return 1f + (Overshoot + 1f) * MathF.Pow(t - 1f, 3f) + Overshoot * MathF.Pow(t - 1f, 2f);
                default: return 1f - (1f - t) * (1f - t);
            }
        }
    }

    public static class DOTween
    {
        private static readonly List<Tween> tweens = new List<Tween>();

        /// <summary>
        /// A tween of no duration lands on its end value at once.
        /// </summary>
        internal static void Register(Tween tween)
        {
            if (tween is Tweener && tween.duration <= 0f) tween.Complete();
            else tweens.Add(tween);
        }

        internal static void Remove(Tween tween) => tweens.Remove(tween);

        internal static bool HasFiniteTweens => tweens.Any(t => t.active && t.loops >= 0);

        internal static void Update(float deltaTime, float unscaledDeltaTime)
        {
            foreach (var tween in tweens.ToList())
            {
                if (tween.active) tween.Update(deltaTime, unscaledDeltaTime);
            }
            tweens.RemoveAll(t => !t.active);
        }

        /// <summary>
        /// Drops every tween without completing it or releasing its awaiters.
        /// </summary>
        internal static void KillAll()
        {
            foreach (var tween in tweens) tween.active = false;
            tweens.Clear();
        }

        internal static int Kill(object target)
        {
            var killed = tweens.Where(t => t.active && ReferenceEquals(t.target, target)).ToList();
            foreach (var tween in killed) tween.Kill();
            return killed.Count;
        }

        public static Sequence Sequence() => new Sequence();

        public static TweenerCore<int> To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration)
            => new TweenerCore<int>(null, getter, setter, endValue, duration, (a, b, t) => (int)Math.Round(a + (b - a) * t));
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T tween, Ease ease) where T : Tween
        {
            if (tween is Tweener tweener) tweener.ease = ease;
            return tween;
        }

        /// <summary>
        /// -1 loops forever.
        /// </summary>
        public static T SetLoops<T>(this T tween, int loops, LoopType loopType = LoopType.Restart) where T : Tween
        {
            tween.loops = loops == 0 ? 1 : loops;
            tween.loopType = loopType;
            return tween;
        }

        /// <summary>
        /// True runs the tween on unscaled time.
        /// </summary>
        public static T SetUpdate<T>(this T tween, bool isIndependentUpdate) where T : Tween
        {
            tween.unscaled = isIndependentUpdate;
            return tween;
        }

        public static T OnComplete<T>(this T tween, TweenCallback action) where T : Tween
        {
            if (tween.completed) action();
            else tween.onComplete += action;
            return tween;
        }
    }

    public static class ShortcutExtensions
    {
        private static TweenerCore<Vector3> To(object target, DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 end, float duration)
            => new TweenerCore<Vector3>(target, getter, setter, end, duration, Vector3.LerpUnclamped);

        private static TweenerCore<float> To(object target, DOGetter<float> getter, DOSetter<float> setter, float end, float duration)
            => new TweenerCore<float>(target, getter, setter, end, duration, Mathf.LerpUnclamped);

        private static Color WithAlpha(Color c, float alpha) => new Color(c.r, c.g, c.b, alpha);

        public static TweenerCore<Vector3> DOScale(this Transform t, Vector3 endValue, float duration)
            => To(t, () => t.localScale, v => t.localScale = v, endValue, duration);

        public static TweenerCore<Vector3> DOScale(this Transform t, float endValue, float duration) => t.DOScale(Vector3.one * endValue, duration);

        public static TweenerCore<Vector3> DOMove(this Transform t, Vector3 endValue, float duration)
            => To(t, () => t.position, v => t.position = v, endValue, duration);

        public static TweenerCore<float> DOMoveY(this Transform t, float endValue, float duration)
            => To(t, () => t.position.y, y => t.position = new Vector3(t.position.x, y, t.position.z), endValue, duration);

        /// <summary>
        /// LocalAxisAdd turns by endValue from the current angles.
        /// </summary>
        public static TweenerCore<Vector3> DORotate(this Transform t, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            Vector3 end = mode == RotateMode.LocalAxisAdd ? t.rotation.eulerAngles + endValue : endValue;
            return To(t, () => t.rotation.eulerAngles, v => t.rotation = Quaternion.Euler(v), end, duration);
        }

        public static TweenerCore<Vector3> DOLocalRotate(this Transform t, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
            => t.DORotate(endValue, duration, mode);

        public static Tweener DOShakePosition(this Transform t, float duration, float strength = 1f, int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true)
            => t.DOShakePosition(duration, Vector3.one * strength, vibrato, randomness, snapping, fadeOut);

        public static Tweener DOShakePosition(this Transform t, float duration, Vector3 strength, int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true)
            => new ShakeTweener(t, duration, strength, fadeOut);

        public static TweenerCore<Vector2> DOAnchorPos(this RectTransform t, Vector2 endValue, float duration)
            => new TweenerCore<Vector2>(t, () => t.anchoredPosition, v => t.anchoredPosition = v, endValue, duration, Vector2.LerpUnclamped);

        public static TweenerCore<float> DOAnchorPosY(this RectTransform t, float endValue, float duration)
            => To(t, () => t.anchoredPosition.y, y => t.anchoredPosition = new Vector2(t.anchoredPosition.x, y), endValue, duration);

        public static TweenerCore<float> DOFade(this SpriteRenderer r, float endValue, float duration)
            => To(r, () => r.color.a, a => r.color = WithAlpha(r.color, a), endValue, duration);

        public static TweenerCore<float> DOFade(this CanvasGroup g, float endValue, float duration)
            => To(g, () => g.alpha, a => g.alpha = a, endValue, duration);

        public static TweenerCore<float> DOFade(this Graphic g, float endValue, float duration)
            => To(g, () => g.color.a, a => g.color = WithAlpha(g.color, a), endValue, duration);

        public static TweenerCore<Color> DOColor(this Graphic g, Color endValue, float duration)
            => new TweenerCore<Color>(g, () => g.color, c => g.color = c, endValue, duration, Color.LerpUnclamped);

        public static TweenerCore<float> DOFillAmount(this Image i, float endValue, float duration)
            => To(i, () => i.fillAmount, f => i.fillAmount = f, endValue, duration);

        public static TweenerCore<float> DOFieldOfView(this Camera c, float endValue, float duration)
            => To(c, () => c.fieldOfView, f => c.fieldOfView = f, endValue, duration);

        /// <summary>
        /// Kills the tweens made on this very component.
        /// </summary>
        public static int DOKill(this Component target) => DOTween.Kill(target);
    }
}

namespace Cysharp.Threading.Tasks
{
    using DG.Tweening;

    public static class DOTweenAsyncExtensions
    {
        /// <summary>
        /// Completes when the tween completes or is killed.
        /// </summary>
        public static UniTask ToUniTask(this Tween tween)
        {
            if (!tween.active) return UniTask.CompletedTask;
            var promise = new Promise();
            tween.finished += promise.SetResult;
            return new UniTask(promise);
        }
    }
}
