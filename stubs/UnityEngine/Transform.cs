// Stand-in for UnityEngine.Transform (Unity is not served here): position and rotation in a hierarchy, no scale.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Keeps a local position and rotation and gets world values by composing them up the parent
    /// chain. Unlike Unity it has no scale, and localEulerAngles and eulerAngles have no setter.
    /// </summary>
    public class Transform : Component, IEnumerable
    {
        internal Vector3 localPos;
        internal Quaternion localRot = Quaternion.identity;
        Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition
        {
            get { return localPos; }
            set { localPos = value; }
        }

        public Quaternion localRotation
        {
            get { return localRot; }
            set { localRot = value; }
        }

        public Vector3 localEulerAngles
        {
            get { return localRot.eulerAngles; }
        }

        public Vector3 position
        {
            get { return parentTransform == null ? localPos : parentTransform.TransformPoint(localPos); }
            set { localPos = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return parentTransform == null ? localRot : parentTransform.rotation * localRot; }
            set { localRot = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
        }

        // Setting the parent keeps the world pose.
        public Transform parent
        {
            get { return parentTransform; }
            set
            {
                Vector3 worldPosition = position;
                Quaternion worldRotation = rotation;
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
                position = worldPosition;
                rotation = worldRotation;
            }
        }

        public Transform root
        {
            get { return parentTransform == null ? this : parentTransform.root; }
        }

        public Vector3 forward { get { return rotation * Vector3.forward; } }
        public Vector3 up { get { return rotation * Vector3.up; } }
        public Vector3 right { get { return rotation * Vector3.right; } }

        public Transform Find(string name)
        {
            // Matches only direct children by exact name, unlike Unity's Find, which also takes a
            // slash-separated path to a deeper child.
            return children.FirstOrDefault(child => child.name == name);
        }

        public void DetachChildren()
        {
            foreach (Transform child in children.ToArray())
                child.parent = null;
        }

        public Vector3 TransformDirection(Vector3 direction) { return rotation * direction; }
        public Vector3 InverseTransformDirection(Vector3 direction) { return Quaternion.Inverse(rotation) * direction; }
        public Vector3 TransformPoint(Vector3 point) { return position + rotation * point; }
        public Vector3 InverseTransformPoint(Vector3 point) { return Quaternion.Inverse(rotation) * (point - position); }

        // Turns about an axis of its own.
        public void Rotate(Vector3 axis, float angle)
        {
            localRot = (localRot * Quaternion.AngleAxis(angle, axis)).Normalized();
        }

        public void Rotate(Vector3 eulerAngles)
        {
            localRot = (localRot * Quaternion.Euler(eulerAngles)).Normalized();
        }

        public void LookAt(Transform target)
        {
            if (target) LookAt(target.position);
        }

        public void LookAt(Vector3 worldPosition)
        {
            rotation = Quaternion.LookRotation(worldPosition - position, Vector3.up);
        }

        public IEnumerator GetEnumerator()
        {
            return children.ToList().GetEnumerator();
        }

        // This transform and all below it, depth first.
        internal IEnumerable<Transform> Descendants()
        {
            yield return this;
            foreach (Transform child in children.ToArray())
                foreach (Transform below in child.Descendants())
                    yield return below;
        }
    }
}
