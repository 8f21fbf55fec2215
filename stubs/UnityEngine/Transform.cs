// Stand-in for Unity's Transform and RectTransform: a parent hierarchy with local position and
// scale (no rotation), world position and lossy scale, and a UI rect whose world corners follow
// from its position, size, anchors and scale (pivot at the centre).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        internal readonly List<Transform> Children = new List<Transform>();
        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;

        /// <summary>
        /// Unlike Unity, where parent can also be assigned directly and then keeps the world
        /// position, the setter here is private, so SetParent is the only way to change it.
        /// </summary>
        public Transform parent { get; private set; }

        public Vector3 lossyScale => parent == null ? localScale : Vector3.Scale(parent.lossyScale, localScale);

        public Vector3 position
        {
            get { return parent == null ? localPosition : parent.position + Vector3.Scale(parent.lossyScale, localPosition); }
            set { localPosition = parent == null ? value : Vector3.Unscale(value - parent.position, parent.lossyScale); }
        }

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            Vector3 world = position;
            parent?.Children.Remove(this);
            parent = newParent;
            newParent?.Children.Add(this);
            if(worldPositionStays) position = world;
        }

        public void SetAsLastSibling()
        {
            // Here a root transform is left in place, whereas Unity moves it to the end of its
            // scene's root objects.
            if(parent == null) return;
            parent.Children.Remove(this);
            parent.Children.Add(this);
        }

        internal Transform Root() => parent == null ? this : parent.Root();

        internal virtual void CopyLayout(Transform from)
        {
            localPosition = from.localPosition;
            localScale = from.localScale;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta;

        // Offsets move the rect's edges inside its anchors; the centre follows their midpoint.
        public Vector2 offsetMin
        {
            get { return (Vector2)localPosition - sizeDelta * 0.5f; }
            set { SetEdges(value, offsetMax); }
        }

        public Vector2 offsetMax
        {
            get { return (Vector2)localPosition + sizeDelta * 0.5f; }
            set { SetEdges(offsetMin, value); }
        }

        private void SetEdges(Vector2 min, Vector2 max)
        {
            sizeDelta = max - min;
            Vector2 centre = (min + max) * 0.5f;
            localPosition = new Vector3(centre.x, centre.y, localPosition.z);
        }

        // The rect's size in its own units: the anchored share of the parent's size plus sizeDelta.
        internal Vector2 Size
        {
            get
            {
                Vector2 parentSize = parent is RectTransform rect ? rect.Size : Vector2.zero;
                Vector2 span = anchorMax - anchorMin;
                return new Vector2(parentSize.x * span.x, parentSize.y * span.y) + sizeDelta;
            }
        }

        public void GetWorldCorners(Vector3[] corners)
        {
            Vector3 scale = lossyScale;
            Vector2 size = Size;
            Vector3 half = new Vector3(size.x * scale.x * 0.5f, size.y * scale.y * 0.5f, 0f);
            Vector3 centre = position;
            corners[0] = centre + new Vector3(-half.x, -half.y, 0f);
            corners[1] = centre + new Vector3(-half.x, half.y, 0f);
            corners[2] = centre + new Vector3(half.x, half.y, 0f);
            corners[3] = centre + new Vector3(half.x, -half.y, 0f);
        }

        internal bool Contains(Vector2 point)
        {
            var corners = new Vector3[4];
            GetWorldCorners(corners);
            return point.x >= corners[0].x && point.x <= corners[2].x && point.y >= corners[0].y && point.y <= corners[2].y;
        }

        internal override void CopyLayout(Transform from)
        {
            base.CopyLayout(from);
            var rect = (RectTransform)from;
            anchorMin = rect.anchorMin;
            anchorMax = rect.anchorMax;
            sizeDelta = rect.sizeDelta;
        }
    }
}
