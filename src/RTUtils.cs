/*
 * Converts one UI element's position into another's coordinate space.
 */
using UnityEngine;

namespace Pelneno
{
    public class RTUtils
    {
        /// <summary>
        /// Finds where from's pivot falls on screen, taking the null camera as a screen-space
        /// overlay canvas, and maps that point into to's local space. Adding it to
        /// to.anchoredPosition gives the anchoredPosition that puts to's pivot over that spot.
        /// </summary>
        public static Vector2 SwitchToRectTransform(RectTransform from, RectTransform to)
        {
            Vector2 localPoint;

            Vector2 fromPivotDerivedOffset = new Vector2(from.rect.width * from.pivot.x + from.rect.xMin, from.rect.height * from.pivot.y + from.rect.yMin);
            Vector2 screenPoint = RectTransformUtility.WorldToScreenPoint(null, from.position);
            screenPoint += fromPivotDerivedOffset;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(to, screenPoint, null, out localPoint);

            Vector2 toPivotDerivedOffset = new Vector2(to.rect.width * to.pivot.x + to.rect.xMin, to.rect.height * to.pivot.y + to.rect.yMin);
            Vector2 pos = to.anchoredPosition + localPoint - toPivotDerivedOffset;
            return pos;
        }
    }
}
