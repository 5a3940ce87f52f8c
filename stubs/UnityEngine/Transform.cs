// Stand-in for Unity's Transform and RectTransform: a parent/child hierarchy whose world position,
// rotation and scale are composed from the local ones, so children move and turn with the parent.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Local position, rotation and scale are stored; world values are recomputed on each read by
    /// walking up the parents, and world setters map back into the parent's frame, with Div leaving
    /// a component undivided where the divisor is zero.
    /// </summary>
    public class Transform : Component
    {
        internal Vector3 lp;
        internal Quaternion lr = Quaternion.identity;
        internal Vector3 ls = Vector3.one;
        [NonSerialized] internal Transform par;
        [NonSerialized] internal List<Transform> kids = new List<Transform>();

        internal Transform Root
        {
            get { Transform t = this; while (!(t.par is null)) t = t.par; return t; }
        }

        // Setting it keeps the world position, rotation and (roughly) scale.
        public Transform parent
        {
            get { return par; }
            set
            {
                if (ReferenceEquals(par, value)) return;
                Vector3 p = position, s = lossyScale;
                Quaternion r = rotation;
                if (!(par is null)) par.kids.Remove(this);
                par = value;
                if (!(value is null)) value.kids.Add(this);
                position = p;
                rotation = r;
                ls = par is null ? s : Div(s, par.lossyScale);
                Engine.AwakeTree(go);
            }
        }

        public Vector3 localPosition { get { return lp; } set { lp = value; } }
        public Vector3 localScale { get { return ls; } set { ls = value; } }

        public Vector3 position
        {
            get { return par is null ? lp : par.TransformPoint(lp); }
            set { lp = par is null ? value : par.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return par is null ? lr : par.rotation * lr; }
            set { lr = (par is null ? value : Quaternion.Inverse(par.rotation) * value).Normalized(); }
        }

        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }

        public Vector3 forward { get { return rotation * Vector3.forward; } }
        public Vector3 right { get { return rotation * Vector3.right; } }
        public Vector3 up { get { return rotation * Vector3.up; } }

        internal Vector3 lossyScale { get { return par is null ? ls : Vector3.Scale(par.lossyScale, ls); } }

        internal Vector3 TransformPoint(Vector3 p)
        {
            Vector3 q = lp + lr * Vector3.Scale(ls, p);
            return par is null ? q : par.TransformPoint(q);
        }

        internal Vector3 InverseTransformPoint(Vector3 w)
        {
            Vector3 q = par is null ? w : par.InverseTransformPoint(w);
            return Div(Quaternion.Inverse(lr) * (q - lp), ls);
        }

        static Vector3 Div(Vector3 a, Vector3 b)
        {
            return new Vector3(b.x == 0f ? a.x : a.x / b.x, b.y == 0f ? a.y : a.y / b.y, b.z == 0f ? a.z : a.z / b.z);
        }

        // In its own axes.
        public void Rotate(Vector3 eulers) { lr = (lr * Quaternion.Euler(eulers)).Normalized(); }

        public void LookAt(Vector3 worldPosition)
        {
            Vector3 d = worldPosition - position;
            if (d.sqrMagnitude > 1e-12f) rotation = Quaternion.LookRotation(d, Vector3.up);
        }

        public int childCount { get { return kids.Count; } }
        public Transform GetChild(int index) { return kids[index]; }

        // The first direct child of that name, active or not.
        public Transform FindChild(string name)
        {
            // A name with '/' is compared as it stands, while Unity's Find follows it as a path
            // through the hierarchy.
            foreach (Transform k in kids) if (k.go.name == name) return k;
            return null;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; }
    }
}
