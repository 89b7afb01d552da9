// Stand-in for the Unity engine (UnityEngine): UnityStandIn is the stand-in's own driver, the host's handle.
//   Reset()                  destroys every scene object, clears registered resources, queued GUI events and input; time to 0.
//   Step(float dt = 0.02f)   one frame: Time advances; Start for new behaviours;
//                            FixedUpdate then physics (Physics2D) once per Time.fixedDeltaTime passed; Start again
//                            for those made meanwhile; Update; coroutines; OnGUI once per queued event
//                            (Event.current set) then once with a Repaint event; due Destroy calls. Behaviours are
//                            stepped in creation order over a snapshot; an exception in a message is logged and the step goes on.
//   Run(float seconds)       Steps 0.02 s frames until that much unscaled time has passed.
//   RegisterResource(string path, Object asset)   what Resources.Load(path) / LoadAll(folder) hand out.
//   Prefab(string path, Action<GameObject> build) builds an asset tree (objects made inside build are not live:
//                            no messages until Instantiate clones them), registers and returns it.
//   QueueGUIEvent(Event e)   for OnGUI in the next Step, e.g. new Event { type = EventType.MouseDown, mousePosition = p, clickCount = 1 }.
//   PlayerPrefsFile          path of the PlayerPrefs file (JSON, written on every Set); default PlayerPrefs.json in the working directory.
//   SetMouse(Vector2 position, bool down)  Input.mousePosition (pixels, origin bottom-left) and button 0 from the next Step.
//   PressKey(KeyCode key)    Input.GetKeyDown(key) is true during the next Step.
//   SetScreen(int width, int height, float dpi)   Screen.width/height/dpi (default 720 x 1280, 320 dpi).
//   ApplicationPause(bool paused)   sends OnApplicationPause(paused) to active behaviours.
// Plain IMGUI layout (origin top-left, y down): each OnGUI call starts a vertical group at (0,0), Screen.width wide.
// A control (Button, Label, GetRect) takes GUILayout.Width/Height if given, else 20 px high and the group's width
// (100 px inside BeginHorizontal). Controls stack downwards; inside BeginHorizontal they go side by side and the
// row then moves down by its tallest control. BeginArea(rect) starts a vertical group at rect's corner, rect.width
// wide; BeginScrollView is a control as tall as the rest of the screen (or Height) whose content starts at its
// top-left minus the scroll position. A MouseDown inside a Button's rect makes it return true (and uses the event).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class UnityStandIn
    {
        internal static readonly List<GameObject> gos = new();
        // What the frames step, kept apart so a frame doesn't walk every component: behaviours, bodies and colliders.
        internal static readonly List<MonoBehaviour> behaviours = new();
        internal static readonly List<Component> bodies = new();
        internal static readonly List<Coroutine> routines = new();
        internal static readonly List<(Object, double)> destroyQueue = new();
        internal static double now, unscaled, acc;
        internal static int building;
        static readonly List<Event> guiEvents = new();
        static bool mouse;

        public static string PlayerPrefsFile { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "PlayerPrefs.json");

        public static void Reset()
        {
            for (int k = 0; k < 3 && gos.Any(g => !g.dead); k++)
                foreach (var g in gos.ToArray()) if (g.transform.p is null || k > 0) DestroyNow(g);
            gos.Clear(); behaviours.Clear(); bodies.Clear(); routines.Clear(); destroyQueue.Clear(); guiEvents.Clear();
            Resources.registered.Clear(); Resources.blanks.Clear();
            now = unscaled = acc = 0;
            Time.time = Time.unscaledTime = Time.deltaTime = 0;
            Time.frameCount = 0;
            mouse = Input.held = false;
            Input.mousePosition = Vector3.zero; Input.keys.Clear(); Input.pending.Clear();
            Physics2D.Clear();
        }

        public static void Step(float dt = 0.02f)
        {
            Time.frameCount++;
            Time.deltaTime = dt;
            now += Time.deltaTime; unscaled += dt;
            Time.time = (float)now; Time.unscaledTime = (float)unscaled;
            Input.held = mouse;
            Input.keys = Input.pending; Input.pending = new();
            Starts();
            for (acc += Time.deltaTime; acc >= Time.fixedDeltaTime - 1e-6; acc -= Time.fixedDeltaTime)
            {
                Time.deltaTime = Time.fixedDeltaTime;
                Each("FixedUpdate");
                Physics2D.Simulate(Time.fixedDeltaTime);
            }
            Time.deltaTime = dt;
            Starts();
            Each("Update");
            foreach (var c in routines.ToArray())
                if (!c.done && c.frame != Time.frameCount)
                {
                    if (c.owner.dead || !c.owner.gameObject.activeInHierarchy) c.done = true;
                    else c.Advance();
                }
            routines.RemoveAll(c => c.done);
            var events = guiEvents.Append(new Event { type = EventType.Repaint }).ToArray();
            guiEvents.Clear();
            foreach (var e in events)
            {
                Event.current = e;
                foreach (var b in Behaviours())
                    if (b.on && !b.dead && b.Has("OnGUI")) { GUILayoutUtility.Begin(); b.Send("OnGUI"); }
            }
            Event.current = null;
            for (int i = 0; i < destroyQueue.Count; i++)
                if (destroyQueue[i].Item2 <= now + 1e-6) { var o = destroyQueue[i].Item1; destroyQueue.RemoveAt(i--); DestroyNow(o); }
            behaviours.RemoveAll(c => c.dead);
            bodies.RemoveAll(c => c.dead);
            gos.RemoveAll(g => g.dead);
        }

        public static void Run(float seconds)
        {
            for (double end = unscaled + seconds - 1e-6; unscaled < end;) Step();
        }

        public static void RegisterResource(string path, Object asset) => Resources.registered[path] = asset;

        public static GameObject Prefab(string path, Action<GameObject> build)
        {
            building++;
            try
            {
                var g = new GameObject(Path.GetFileName(path));
                build(g);
                RegisterResource(path, g);
                return g;
            }
            finally { building--; }
        }

        public static void QueueGUIEvent(Event e) => guiEvents.Add(e);
        public static void SetMouse(Vector2 position, bool down) { Input.mousePosition = position; mouse = down; }
        public static void PressKey(KeyCode key) => Input.pending.Add(key);
        public static void SetScreen(int width, int height, float dpi) { Screen.SetResolution(width, height, Screen.fullScreen); Screen.dpi = dpi; }
        public static void ApplicationPause(bool paused)
        {
            foreach (var b in Behaviours()) if (b.on && !b.dead) b.Send("OnApplicationPause", paused);
        }

        static MonoBehaviour[] Behaviours() => behaviours.ToArray();

        internal static void Track(Component c)
        {
            if (c is MonoBehaviour m) behaviours.Add(m);
            else if (c is Collider2D || c is Rigidbody2D) bodies.Add(c);
        }

        static void Starts()
        {
            foreach (var b in Behaviours())
                if (b.on && !b.dead && !b.started)
                {
                    b.started = true;
                    if (b.Send("Start") is IEnumerator e && b.on && !b.dead) b.StartCoroutine(e);
                }
        }

        static void Each(string msg)
        {
            foreach (var b in Behaviours()) if (b.on && !b.dead && b.started && b.Has(msg)) b.Send(msg);
        }

        internal static void DestroyNow(Object o)
        {
            if (o is null || o.dead) return;
            if (o is Transform) { Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead."); return; }
            if (o is Component c)
            {
                if (c is MonoBehaviour m) { m.on = false; if (m.awoken) m.Send("OnDestroy"); }
                c.dead = true; c.go.comps.Remove(c);
                return;
            }
            if (!(o is GameObject g)) { o.dead = true; return; }
            var tree = g.Tree().ToList();
            foreach (var x in tree) foreach (var m in x.comps.OfType<MonoBehaviour>()) m.on = false;
            foreach (var x in tree) foreach (var m in x.comps.OfType<MonoBehaviour>().ToArray()) if (m.awoken && !m.dead) m.Send("OnDestroy");
            foreach (var x in tree) { foreach (var k in x.comps) k.dead = true; x.dead = true; }
            g.transform.p?.kids.Remove(g.transform);
            g.transform.p = null;
        }
    }
}
