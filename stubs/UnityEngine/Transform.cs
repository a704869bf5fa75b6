// Stand-in for the Unity engine: Transform and RectTransform. Rotation is kept but does not move
// children. Overlay canvases: world units are screen pixels, and a RectTransform's world position is
// its parent's plus anchoredPosition times the parent's lossy scale.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        [SerializeField] internal Vector3 localPosition;
        public Quaternion rotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();

        public Transform parent
        {
            get => parentTransform;
            set
            {
                // The setter keeps localPosition, so the world position shifts with the new
                // parent; Unity's parent setter keeps the world position and changes the local one
                // instead.
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
            }
        }

        internal Vector3 lossyScale
        {
            get
            {
                if (parent == null)
                {
                    return localScale;
                }
                var p = parent.lossyScale;
                return new Vector3(p.x * localScale.x, p.y * localScale.y, p.z * localScale.z);
            }
        }

        public Vector3 position
        {
            get
            {
                if (parent == null)
                {
                    return localPosition;
                }
                var s = parent.lossyScale;
                return parent.position + new Vector3(localPosition.x * s.x, localPosition.y * s.y, localPosition.z * s.z);
            }
            set
            {
                if (parent == null)
                {
                    localPosition = value;
                    return;
                }
                var s = parent.lossyScale;
                var d = value - parent.position;
                localPosition = new Vector3(d.x / s.x, d.y / s.y, d.z / s.z);
            }
        }
    }

    /// <summary>
    /// Anchors are collapsed at the parent's pivot, so anchoredPosition is the offset from it.
    /// </summary>
    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;
        public Vector2 pivot = new Vector2(0.5f, 0.5f);

        public Vector2 anchoredPosition
        {
            get => localPosition;
            set => localPosition = new Vector3(value.x, value.y, localPosition.z);
        }

        public Rect rect => new Rect(-sizeDelta.x * pivot.x, -sizeDelta.y * pivot.y, sizeDelta.x, sizeDelta.y);

        public Vector2 offsetMax
        {
            get => anchoredPosition + new Vector2(sizeDelta.x * (1 - pivot.x), sizeDelta.y * (1 - pivot.y));
            set
            {
                var offsetMin = anchoredPosition - new Vector2(sizeDelta.x * pivot.x, sizeDelta.y * pivot.y);
                sizeDelta = value - offsetMin;
                anchoredPosition = offsetMin + new Vector2(sizeDelta.x * pivot.x, sizeDelta.y * pivot.y);
            }
        }

        /// <summary>
        /// Bottom-left, top-left, top-right, bottom-right, in world units.
        /// </summary>
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            var r = worldRect;
            // These corners ignore rotation and always have z 0; Unity rotates them and gives
            // their real depth.
            fourCornersArray[0] = new Vector3(r.xMin, r.yMin, 0);
            fourCornersArray[1] = new Vector3(r.xMin, r.yMax, 0);
            fourCornersArray[2] = new Vector3(r.xMax, r.yMax, 0);
            fourCornersArray[3] = new Vector3(r.xMax, r.yMin, 0);
        }

        internal Rect worldRect
        {
            get
            {
                var s = lossyScale;
                var p = position;
                var r = rect;
                float x1 = p.x + r.xMin * s.x, x2 = p.x + r.xMax * s.x;
                float y1 = p.y + r.yMin * s.y, y2 = p.y + r.yMax * s.y;
                return Rect.MinMaxRect(Mathf.Min(x1, x2), Mathf.Min(y1, y2), Mathf.Max(x1, x2), Mathf.Max(y1, y2));
            }
        }
    }

    public static class RectTransformUtility
    {
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            return cam == null ? (Vector2)worldPoint : (Vector2)cam.WorldToScreenPoint(worldPoint);
        }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            // The camera argument and rotation are ignored and the result is always true; with a
            // camera, Unity casts through it and can return false.
            var s = rect.lossyScale;
            var d = screenPoint - (Vector2)rect.position;
            localPoint = new Vector2(d.x / s.x, d.y / s.y);
            return true;
        }
    }
}
