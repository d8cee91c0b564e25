// Plain stand-in for Unity's Transform: a parent/child hierarchy with local and world position,
// rotation and scale.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        [SerializeField] internal Vector3 m_LocalPosition;
        [SerializeField] internal Quaternion m_LocalRotation = Quaternion.identity;
        [SerializeField] internal Vector3 m_LocalScale = Vector3.one;
        internal Transform m_Parent;
        internal readonly List<Transform> children = new List<Transform>();

        public Transform parent { get { return m_Parent; } set { SetParent(value, true); } }

        public Transform root { get { var t = this; while (t.m_Parent != null) t = t.m_Parent; return t; } }

        public int childCount { get { return children.Count; } }

        public Transform GetChild(int index) { return children[index]; }

        public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }

        public virtual Vector3 localPosition { get { return m_LocalPosition; } set { m_LocalPosition = value; } }
        public Quaternion localRotation { get { return m_LocalRotation; } set { m_LocalRotation = value; } }
        public Vector3 localScale { get { return m_LocalScale; } set { m_LocalScale = value; } }

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                var local = Matrix4x4.TRS(localPosition, m_LocalRotation, m_LocalScale);
                return m_Parent == null ? local : m_Parent.localToWorldMatrix * local;
            }
        }

        public Matrix4x4 worldToLocalMatrix { get { return localToWorldMatrix.inverse; } }

        public Vector3 position
        {
            get { return m_Parent == null ? localPosition : m_Parent.localToWorldMatrix.MultiplyPoint3x4(localPosition); }
            set { localPosition = m_Parent == null ? value : m_Parent.worldToLocalMatrix.MultiplyPoint3x4(value); }
        }

        public Quaternion rotation
        {
            get { return m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation; }
            set { m_LocalRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value; }
        }

        public Vector3 lossyScale
        {
            // Multiplies local scales axis by axis and ignores rotation, while Unity derives
            // lossyScale from the world matrix, which differs under a rotated parent with
            // non-uniform scale.
            get { return m_Parent == null ? m_LocalScale : Vector3.Scale(m_Parent.lossyScale, m_LocalScale); }
        }

        /// <summary>
        /// Read-only here, while Unity's up can also be set to rotate the transform.
        /// </summary>
        public Vector3 up { get { return rotation * Vector3.up; } }

        public Vector3 TransformPoint(Vector3 p) { return localToWorldMatrix.MultiplyPoint3x4(p); }
        public Vector3 InverseTransformPoint(Vector3 p) { return worldToLocalMatrix.MultiplyPoint3x4(p); }

        public bool IsChildOf(Transform other)
        {
            for (var t = this; t != null; t = t.m_Parent) if (t == other) return true;
            return false;
        }

        public void SetParent(Transform p, bool worldPositionStays = true)
        {
            if (p == m_Parent || (p != null && p.IsChildOf(this))) return;
            var go = gameObject;
            bool wasActive = go.activeInHierarchy;
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            var formerScene = root.gameObject.sceneData;
            Detach();
            if (p != null) AttachTo(p);
            else EngineHost.AddRoot(go, formerScene);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                var ps = p == null ? Vector3.one : p.lossyScale;
                m_LocalScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            OnParentChanged();
            if (wasActive != go.activeInHierarchy) EngineHost.ActiveChanged(go, !wasActive);
        }

        static float Div(float a, float b) { return b == 0f ? a : a / b; }

        /// <summary>Lets a derived transform (RectTransform) react to a new parent.</summary>
        internal virtual void OnParentChanged() { }

        internal void AttachTo(Transform p)
        {
            m_Parent = p;
            p.children.Add(this);
        }

        internal void Detach()
        {
            if (m_Parent != null) m_Parent.children.Remove(this);
            else EngineHost.RemoveRoot(gameObject);
            m_Parent = null;
        }

        List<Transform> Siblings()
        {
            return m_Parent != null ? m_Parent.children : EngineHost.RootTransforms(gameObject);
        }

        public void SetSiblingIndex(int index)
        {
            var s = Siblings();
            s.Remove(this);
            s.Insert(Mathf.Clamp(index, 0, s.Count), this);
        }

        public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }
    }
}
