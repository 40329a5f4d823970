// Stand-in for DOTween (DG.Tweening): float tweens with DOTween's default ease (OutQuad), ticked by the host each frame.
using System.Collections.Generic;

namespace DG.Tweening
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);
    public delegate void TweenCallback();

    public class Tweener
    {
        readonly DOSetter<float> setter;
        readonly float start, end, duration;
        float elapsed;
        bool active = true;
        TweenCallback onComplete;

        internal Tweener(float start, DOSetter<float> setter, float end, float duration)
        {
            this.start = start;
            this.setter = setter;
            this.end = end;
            this.duration = duration;
        }

        public Tweener OnComplete(TweenCallback action) { onComplete = action; return this; }
        public void Kill() { active = false; }
        public bool IsActive() { return active; }

        internal void Tick(float deltaTime)
        {
            elapsed += deltaTime;
            var t = duration > 0 ? System.Math.Min(elapsed / duration, 1f) : 1f;
            setter(start + (end - start) * t * (2 - t));
            if (t < 1 || !active) return;
            active = false;
            onComplete?.Invoke();
        }
    }

    public static class DOTween
    {
        static readonly List<Tweener> Tweens = new List<Tweener>();

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            var t = new Tweener(getter(), setter, endValue, duration);
            Tweens.Add(t);
            return t;
        }

        /// <summary>
        /// Returns nothing and takes no complete flag here, unlike DOTween's KillAll, which can
        /// complete the tweens before killing them and returns how many it killed.
        /// </summary>
        public static void KillAll()
        {
            foreach (var t in Tweens) t.Kill();
            Tweens.Clear();
        }

        internal static void Tick(float deltaTime)
        {
            foreach (var t in Tweens.ToArray()) if (t.IsActive()) t.Tick(deltaTime);
            Tweens.RemoveAll(t => !t.IsActive());
        }
    }
}
