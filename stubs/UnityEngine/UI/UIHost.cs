// Plain stand-in for Unity's UI update and input dispatch: at the end of each frame root canvases
// are fitted to the screen, changed layout groups rebuilt and dirty graphics' vertices rebuilt.
// Host side (EngineHost): wiring persistent event calls, visibility/pressability checks and taps.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine.UI
{
    internal static class UISystem
    {
        static bool started;
        internal static readonly HashSet<Graphic> dirtyGraphics = new HashSet<Graphic>();
        internal static readonly List<LayoutGroup> layoutGroups = new List<LayoutGroup>();

        internal static void Init()
        {
            if (started)
            {
                return;
            }
            started = true;
            EngineHost.RenderHook += EndOfFrame;
            EngineHost.ResetHook += () =>
            {
                dirtyGraphics.Clear();
                layoutGroups.Clear();
                Canvas.ResetAll();
            };
        }

        static void EndOfFrame()
        {
            foreach (var c in Canvas.Enabled)
            {
                if (c != null)
                {
                    c.FitScreen();
                }
            }
            // Nested groups are rebuilt from their topmost layout ancestor; a rebuild can dirty
            // others, so a few passes are allowed.
            for (int pass = 0; pass < 4; pass++)
            {
                var roots = new List<RectTransform>();
                foreach (var g in layoutGroups.ToArray())
                {
                    if (g != null && g.isActiveAndEnabled && (g.dirty || ChildrenChanged(g)) && !roots.Contains(LayoutRoot(g)))
                    {
                        roots.Add(LayoutRoot(g));
                    }
                }
                if (roots.Count == 0)
                {
                    break;
                }
                roots.ForEach(LayoutRebuilder.ForceRebuildLayoutImmediate);
            }
            var graphics = new Graphic[dirtyGraphics.Count];
            dirtyGraphics.CopyTo(graphics);
            dirtyGraphics.Clear();
            foreach (var g in graphics)
            {
                if (g != null && g.IsActive())
                {
                    g.Build();
                }
            }
        }

        static bool ChildrenChanged(LayoutGroup g)
        {
            var now = LayoutGroup.ActiveChildren(g.transform);
            if (now.Count != g.lastChildren.Count)
            {
                return true;
            }
            for (int i = 0; i < now.Count; i++)
            {
                if (now[i] != g.lastChildren[i])
                {
                    return true;
                }
            }
            return false;
        }

        static RectTransform LayoutRoot(LayoutGroup g)
        {
            var t = g.transform;
            while (t.parent != null && Array.Exists(t.parent.GetComponents<LayoutGroup>(), p => p.isActiveAndEnabled))
            {
                t = t.parent;
            }
            return t as RectTransform;
        }
    }
}

namespace UnityEngine
{
    public static partial class EngineHost
    {
        // Adds a persistent call as a scene file would hold it: target's public method, with a fixed
        // argument (int or bool) or none.
        public static void Wire(UnityEventBase ev, Object target, string method, object arg = null)
        {
            var call = new PersistentCall { m_Target = target, m_MethodName = method };
            switch (arg)
            {
                case null:
                    call.m_Mode = PersistentListenerMode.Void;
                    break;
                case int i:
                    call.m_Mode = PersistentListenerMode.Int;
                    call.m_IntArgument = i;
                    break;
                case bool b:
                    call.m_Mode = PersistentListenerMode.Bool;
                    call.m_BoolArgument = b;
                    break;
                default:
                    throw new ArgumentException("Unsupported persistent argument type: " + arg.GetType().Name);
            }
            if (call.Find() == null)
            {
                throw new ArgumentException("No public method " + method + " on " + target + " for that argument");
            }
            ev.m_PersistentCalls.Add(call);
        }

        // Active in the hierarchy, not faded out by a CanvasGroup and not wholly outside its root canvas.
        public static bool IsVisible(GameObject go) =>
            go != null && go.activeInHierarchy && CanvasGroup.All(go.transform, g => g.alpha > 0f) && OnCanvas(go.transform);

        // False when a UI rect lies wholly outside the rect of its root canvas, both in world space.
        static bool OnCanvas(Transform t)
        {
            Canvas root = null;
            for (var p = t; p != null; p = p.parent)
            {
                root = p.GetComponent<Canvas>() ?? root;
            }
            if (!(t is RectTransform rt) || root == null || !(root.transform is RectTransform canvas))
            {
                return true;
            }
            Rect r = rt.rect, c = canvas.rect;
            Vector3 a = rt.TransformPoint(new Vector3(r.xMin, r.yMin)), b = rt.TransformPoint(new Vector3(r.xMax, r.yMax));
            Vector3 ca = canvas.TransformPoint(new Vector3(c.xMin, c.yMin)), cb = canvas.TransformPoint(new Vector3(c.xMax, c.yMax));
            return Mathf.Min(a.x, b.x) <= Mathf.Max(ca.x, cb.x) && Mathf.Max(a.x, b.x) >= Mathf.Min(ca.x, cb.x)
                && Mathf.Min(a.y, b.y) <= Mathf.Max(ca.y, cb.y) && Mathf.Max(a.y, b.y) >= Mathf.Min(ca.y, cb.y);
        }

        // Visible, reachable by raycasts, and every Selectable on it interactable.
        public static bool IsPressable(GameObject go) =>
            IsVisible(go) && CanvasGroup.All(go.transform, g => g.blocksRaycasts)
            && Array.TrueForAll(go.GetComponents<Selectable>(), s => s.IsInteractable());

        // Pointer down, up and click to the enabled handlers on the object, if it can be pressed.
        public static bool Tap(GameObject go)
        {
            if (!IsPressable(go))
            {
                return false;
            }
            var data = new PointerEventData
            {
                button = PointerEventData.InputButton.Left,
            };
            // Each handler runs on its own, as the event system does: an exception is logged, not thrown.
            foreach (var h in Handlers<IPointerDownHandler>(go))
            {
                Safe(() => h.OnPointerDown(data));
            }
            foreach (var h in Handlers<IPointerUpHandler>(go))
            {
                Safe(() => h.OnPointerUp(data));
            }
            foreach (var h in Handlers<IPointerClickHandler>(go))
            {
                Safe(() => h.OnPointerClick(data));
            }
            return true;
        }

        static void Safe(Action call)
        {
            try
            {
                call();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        static List<T> Handlers<T>(GameObject go)
        {
            var list = new List<T>();
            foreach (var c in go.GetComponents<T>())
            {
                if (!(c is Behaviour b) || b.isActiveAndEnabled)
                {
                    list.Add(c);
                }
            }
            return list;
        }
    }

    public static partial class EngineHost
    {
        /// <summary>Vertices of a graphic's last mesh rebuild, -1 before any.</summary>
        public static int VertexCount(UnityEngine.UI.Graphic graphic) => graphic.builtVertexCount;
    }
}
