// Stand-in for the Unity engine API: Transform (hierarchy, position and rotation; no scale).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's Transform, deriving world position and rotation from the parent chain on
    /// every read.
    /// </summary>
    public class Transform : Component, IEnumerable
    {
        readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        internal Quaternion localRotation = Quaternion.identity;

        public Transform parent { get; private set; }
        public int childCount { get { return children.Count; } }
        public Transform GetChild(int index) { return children[index]; }
        public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }

        // Keeps the local position and rotation; wakes or disables the object if its activity changes.
        public void SetParent(Transform p)
        {
            // Unlike here, Unity's SetParent(Transform) keeps the world position.
            var was = gameObject.activeInHierarchy;
            lock (Registry)
            {
                if (parent != null) parent.children.Remove(this);
                parent = p;
                if (p != null) p.children.Add(this);
            }
            if (destroyed || was == gameObject.activeInHierarchy) return;
            if (was) gameObject.Disable();
            else gameObject.Wake();
        }

        public Vector3 position
        {
            get { return parent == null ? localPosition : parent.position + parent.rotation * localPosition; }
            set { localPosition = parent == null ? value : parent.rotation.Inverse() * (value - parent.position); }
        }

        public Quaternion rotation
        {
            get { return parent == null ? localRotation : parent.rotation * localRotation; }
            set { localRotation = parent == null ? value : parent.rotation.Inverse() * value; }
        }

        public Vector3 forward { get { return rotation * Vector3.forward; } }
        public Vector3 right { get { return rotation * Vector3.right; } }
    }
}
