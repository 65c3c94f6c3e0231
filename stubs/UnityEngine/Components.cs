// Stand-in for Unity's engine components: rendering and audio keep state only; the camera maps
// screen to world orthographically; Physics2D tests boxes; the Animator advances states by time
// and calls the events the host registers, as clips would.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Texture : Object
    {
        public int width = 1, height = 1;
    }

    public class Texture2D : Texture
    {
    }

    public class Sprite : Object
    {
        /// <summary>
        /// Ignores the rect and pivot and only copies the texture's name. Unity builds the sprite
        /// from that area of the texture.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return new Sprite { name = texture?.name }; }
    }

    public class Material : Object { }

    public class AudioClip : Object { }

    public enum SpriteDrawMode { Simple, Sliced, Tiled }

    public class Renderer : Behaviour
    {
        public int sortingOrder;
        public Material sharedMaterial;
        /// <summary>
        /// Returns the shared material itself, whereas Unity's Renderer.material gives the renderer
        /// its own copy.
        /// </summary>
        public Material material { get { return sharedMaterial; } set { sharedMaterial = value; } }
        /// <summary>
        /// Bounds come from the transform's position and scale, while Unity uses the extents of the
        /// mesh or sprite.
        /// </summary>
        public Bounds bounds { get { return new Bounds(transform.position, transform.localScale); } }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
        public SpriteDrawMode drawMode;
        public Vector2 size = new Vector2(1, 1);
    }

    public class MeshRenderer : Renderer { }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool mute;
        public bool loop;
        public bool isPlaying { get; private set; }
        /// <summary>
        /// isPlaying stays true until Stop is called, whereas in Unity it turns false once a
        /// non-looping clip ends.
        /// </summary>
        public void Play() { isPlaying = clip != null; }
        public void Stop() { isPlaying = false; }
    }

    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode;
        public Camera worldCamera;
        public static void ForceUpdateCanvases() { }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
    }

    public class Camera : Behaviour
    {
        public float orthographicSize = 5f;

        public static Camera main
        {
            get
            {
                // Finds the camera by the object name "Main Camera", where Unity takes the first
                // enabled camera tagged MainCamera.
                var go = Engine.objects.FirstOrDefault(o => o.name == "Main Camera" && o.activeInHierarchy && o.GetComponent<Camera>() != null);
                return go?.GetComponent<Camera>();
            }
        }

        private float UnitsPerPixel { get { return 2f * orthographicSize / Screen.height; } }

        public Vector3 ScreenToWorldPoint(Vector3 screen)
        {
            var p = transform.position;
            return new Vector3(p.x + (screen.x - Screen.width / 2f) * UnitsPerPixel, p.y + (screen.y - Screen.height / 2f) * UnitsPerPixel, p.z + screen.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 world)
        {
            var p = transform.position;
            return new Vector3((world.x - p.x) / UnitsPerPixel + Screen.width / 2f, (world.y - p.y) / UnitsPerPixel + Screen.height / 2f, world.z - p.z);
        }
    }

    public class Collider2D : Behaviour
    {
        public Vector2 offset;
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1, 1);

        internal bool Contains(Vector2 point)
        {
            GetBox(out var min, out var max);
            return point.x >= min.x && point.x <= max.x && point.y >= min.y && point.y <= max.y;
        }

        private void GetBox(out Vector2 min, out Vector2 max)
        {
            var centre = (Vector2)transform.position + offset;
            var half = new Vector2(size.x * transform.localScale.x / 2, size.y * transform.localScale.y / 2);
            min = centre - half;
            max = centre + half;
        }

        /// <summary>The distance along the ray at which it enters the box, or null when it misses.</summary>
        internal float? Intersect(Vector2 origin, Vector2 direction, float maxDistance)
        {
            GetBox(out var min, out var max);
            float near = 0, far = maxDistance;
            float[] o = { origin.x, origin.y }, d = { direction.x, direction.y }, lo = { min.x, min.y }, hi = { max.x, max.y };
            for (var axis = 0; axis < 2; axis++)
            {
                if (Math.Abs(d[axis]) < 1e-7f)
                {
                    if (o[axis] < lo[axis] || o[axis] > hi[axis]) return null;
                    continue;
                }
                var t1 = (lo[axis] - o[axis]) / d[axis];
                var t2 = (hi[axis] - o[axis]) / d[axis];
                near = Math.Max(near, Math.Min(t1, t2));
                far = Math.Min(far, Math.Max(t1, t2));
                if (near > far) return null;
            }
            return near;
        }

        public int Raycast(Vector2 direction, RaycastHit2D[] results, float distance = float.PositiveInfinity)
        {
            var hits = Physics2D.Cast((Vector2)transform.position + offset, direction, distance).Where(h => h.collider != this).ToArray();
            var count = Math.Min(hits.Length, results.Length);
            Array.Copy(hits, results, count);
            return count;
        }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider;
        public Vector2 point;
        public float distance;
        public Transform transform { get { return collider != null ? collider.transform : null; } }
        public static implicit operator bool(RaycastHit2D hit) { return hit.collider != null; }
    }

    public static class Physics2D
    {
        private static IEnumerable<BoxCollider2D> Colliders()
        {
            // Only BoxCollider2D counts here, while Unity's Physics2D tests every kind of 2D
            // collider.
            return Engine.objects.Where(go => go.activeInHierarchy).SelectMany(go => go.GetComponents<BoxCollider2D>()).Where(c => c.enabled);
        }

        internal static RaycastHit2D[] Cast(Vector2 origin, Vector2 direction, float distance)
        {
            var dir = direction.normalized;
            return Colliders()
                .Select(c => new { c, t = c.Intersect(origin, dir, distance) })
                .Where(h => h.t.HasValue)
                .OrderBy(h => h.t.Value)
                .Select(h => new RaycastHit2D { collider = h.c, distance = h.t.Value, point = origin + dir * h.t.Value })
                .ToArray();
        }

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity)
        {
            if (direction.magnitude > 1e-7f) return Cast(origin, direction, distance).FirstOrDefault();
            var nearest = Colliders().Where(c => c.Contains(origin)).OrderBy(c => c.transform.position.z).FirstOrDefault();
            return new RaycastHit2D { collider = nearest, point = origin };
        }

        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity)
        {
            return Cast(origin, direction, distance);
        }
    }

    public struct AnimatorStateInfo
    {
        public float normalizedTime;
        public float length;
        internal AnimatorStateInfo(float time, float length) { normalizedTime = time; this.length = length; }
    }

    public class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    public class Animator : Behaviour
    {
        /// <summary>One state as the scene's controller would hold it; shared by the copies.</summary>
        public class State
        {
            public float length = 1f;
            public string next;
            public List<KeyValuePair<float, string>> events = new List<KeyValuePair<float, string>>();
            public List<StateMachineBehaviour> behaviours = new List<StateMachineBehaviour>();
        }

        private Dictionary<string, State> _states = new Dictionary<string, State>();
        private Dictionary<string, int> _parameters = new Dictionary<string, int>();
        private string _default;
        private string _current;
        private float _time;
        private float _eventsUpTo;

        public string CurrentState { get { return _current; } }

        /// <summary>
        /// Host side: a state, its length in seconds, and the state it moves to at its end. The
        /// first state added is the default one, played when nothing else was.
        /// </summary>
        public State AddState(string name, float length = 1f, string next = null)
        {
            if (_default == null) _default = name;
            return _states[name] = new State { length = length, next = next };
        }

        /// <summary>Host side: an animation event that calls the method when the state passes the time.</summary>
        public void AddEvent(string state, float normalizedTime, string method)
        {
            if (!_states.ContainsKey(state)) AddState(state);
            _states[state].events.Add(new KeyValuePair<float, string>(normalizedTime, method));
        }

        private State Current { get { return _current != null && _states.TryGetValue(_current, out var s) ? s : new State(); } }

        public void Play(string stateName)
        {
            if (_current != null && _current != stateName) Exit();
            _current = stateName;
            _time = 0;
            _eventsUpTo = -1;
        }

        private void Exit()
        {
            var info = GetCurrentAnimatorStateInfo(0);
            foreach (var behaviour in Current.behaviours) behaviour.OnStateExit(this, info, 0);
        }

        public void StopPlayback() { }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo(_time, Current.length);
        }

        public void SetBool(string name, bool value) { _parameters[name] = value ? 1 : 0; }
        public void SetInteger(string name, int value) { _parameters[name] = value; }
        public int GetInteger(string name) { return _parameters.TryGetValue(name, out var v) ? v : 0; }
        public void SetTrigger(string name) { _parameters[name] = 1; }

        internal void Tick(float deltaTime)
        {
            if (_current == null && _default != null) Play(_default);
            if (_current == null) return;
            var state = Current;
            _time += deltaTime / state.length;
            foreach (var e in state.events.ToArray())
            {
                if (e.Key <= _eventsUpTo || e.Key > _time) continue;
                foreach (var b in GetComponents<MonoBehaviour>()) Engine.Send(b, e.Value);
            }
            _eventsUpTo = _time;
            if (state.next != null && _time >= 1f && Alive(this))
            {
                Play(state.next);
            }
        }
    }
}
