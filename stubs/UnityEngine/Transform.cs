// Stands in for UnityEngine.Transform and RectTransform: the parent/child hierarchy (enumerated by foreach), sibling order,
// local position/rotation/scale and the world values computed through the parents. RectTransform keeps its layout
// values as plain state; anchoredPosition is the local x/y.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum Space { World = 0, Self = 1 }

    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform parentTr;
        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        internal Transform() { }
        internal void CopyFrom(Transform other)
        {
            localPosition = other.localPosition;
            localRotation = other.localRotation;
            localScale = other.localScale;
            parentTr = other.parentTr;
            if (parentTr != null) parentTr.children[parentTr.children.IndexOf(other)] = this;
            children.AddRange(other.children);
            foreach (Transform c in children) c.parentTr = this;
        }

        public Transform parent => parentTr;
        public Transform root => parentTr == null ? this : parentTr.root;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        /// <summary>
        /// Enumerates a copy of the child list taken when the foreach starts, so a child reparented
        /// during the loop is still visited; Unity's enumerator reads the live list by index and
        /// can skip one.
        /// </summary>
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
        public bool IsChildOf(Transform parent)
        {
            for (Transform t = this; t != null; t = t.parentTr) if (t == parent) return true;
            return false;
        }
        public Transform Find(string n)
        {
            Transform t = this;
            foreach (string part in n.Split('/'))
            {
                t = t.children.FirstOrDefault(c => c.name == part);
                if (t == null) return null;
            }
            return t;
        }

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            Vector3 pos = position;
            Quaternion rot = rotation;
            Vector3 scale = lossyScale;
            List<GameObject> before = gameObject.Hierarchy(true).Where(g => g.activeInHierarchy).ToList();
            SetParentRaw(p);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                Vector3 ps = parentTr == null ? Vector3.one : parentTr.lossyScale;
                localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            gameObject.SendActivation(before);
        }
        static float Div(float a, float b) => b == 0f ? a : a / b;
        internal void SetParentRaw(Transform p)
        {
            if (ReferenceEquals(p, this) || (!ReferenceEquals(p, null) && p.IsChildOf(this))) return;
            if (!ReferenceEquals(parentTr, null)) parentTr.children.Remove(this);
            parentTr = p;
            if (!ReferenceEquals(p, null)) p.children.Add(this);
        }

        void SetSiblingIndex(int index)
        {
            if (parentTr == null) return;
            List<Transform> list = parentTr.children;
            list.Remove(this);
            list.Insert(Mathf.Clamp(index, 0, list.Count), this);
        }
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        internal Vector3 lossyScale => parentTr == null ? localScale : Vector3.Scale(parentTr.lossyScale, localScale);
        public Quaternion rotation
        {
            get => parentTr == null ? localRotation : parentTr.rotation * localRotation;
            set => localRotation = parentTr == null ? value : Quaternion.Inverse(parentTr.rotation) * value;
        }
        public Vector3 position
        {
            get => parentTr == null ? localPosition : parentTr.TransformPoint(localPosition);
            set => localPosition = parentTr == null ? value : parentTr.InverseTransformPoint(value);
        }
        public Vector3 localEulerAngles => localRotation.eulerAngles;
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }

        public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 local = Quaternion.Inverse(rotation) * (p - position);
            Vector3 s = lossyScale;
            return new Vector3(Div(local.x, s.x), Div(local.y, s.y), Div(local.z, s.z));
        }
        public void SetPositionAndRotation(Vector3 pos, Quaternion rot)
        {
            position = pos;
            rotation = rot;
        }
        public void Translate(Vector3 translation, Space relativeTo)
            => position += relativeTo == Space.World ? translation : rotation * translation;
        public void Rotate(float x, float y, float z) => localRotation = localRotation * Quaternion.Euler(x, y, z);
        public void LookAt(Vector3 worldPosition)
        {
            Vector3 d = worldPosition - position;
            if (d != Vector3.zero) rotation = Quaternion.LookRotation(d);
        }
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);
        public Vector2 anchoredPosition
        {
            get => new Vector2(localPosition.x, localPosition.y);
            set => localPosition = new Vector3(value.x, value.y, localPosition.z);
        }
        public Vector2 offsetMin
        {
            get => anchoredPosition - new Vector2(sizeDelta.x * pivot.x, sizeDelta.y * pivot.y);
            set
            {
                Vector2 d = value - offsetMin;
                sizeDelta -= d;
                anchoredPosition += new Vector2(d.x * (1f - pivot.x), d.y * (1f - pivot.y));
            }
        }
        public Vector2 offsetMax
        {
            get => anchoredPosition + new Vector2(sizeDelta.x * (1f - pivot.x), sizeDelta.y * (1f - pivot.y));
            set
            {
                Vector2 d = value - offsetMax;
                sizeDelta += d;
                anchoredPosition += new Vector2(d.x * pivot.x, d.y * pivot.y);
            }
        }
        // Bottom left, top left, top right, bottom right of the rectangle (sizeDelta around the pivot), in world space.
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            // Anchors never enter these corners: with stretched anchors Unity also takes the
            // rectangle's size from the parent, but this stub uses sizeDelta alone, so a
            // full-stretch rectangle with sizeDelta zero gets four equal corners here.
            float xMin = -pivot.x * sizeDelta.x, yMin = -pivot.y * sizeDelta.y, xMax = xMin + sizeDelta.x, yMax = yMin + sizeDelta.y;
            fourCornersArray[0] = TransformPoint(new Vector3(xMin, yMin, 0f));
            fourCornersArray[1] = TransformPoint(new Vector3(xMin, yMax, 0f));
            fourCornersArray[2] = TransformPoint(new Vector3(xMax, yMax, 0f));
            fourCornersArray[3] = TransformPoint(new Vector3(xMax, yMin, 0f));
        }
    }
}
