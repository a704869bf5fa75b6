/*
 * Darkens the screen around one rectangle during the tutorial, leaving a hole at the target.
 */
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

namespace Pelneno
{
    public class UI_TutorialBlocker : MonoBehaviour
    {
        [Header("Components")]
        [SerializeField] private LayoutElement areaOfInterest;
        [SerializeField] private LayoutElement topBlocking;
        [SerializeField] private LayoutElement leftBlocking;
        [SerializeField] private CanvasGroup canvasGroup;

        /// <summary>
        /// position is the hole's centre, with y measured down from the top. The top and left
        /// blockers push the hole into place; e.g. centre (500, 300) and size (200, 100) give a top
        /// height of 250 and a left width of 400.
        /// </summary>
        public async void Show(Vector2 position, Vector2 size)
        {
            gameObject.SetActive(true);

            //Wait a couple frames so hidden children compute their layoyut
            await UniTask.DelayFrame(2);

            canvasGroup.alpha = 1f;
            canvasGroup.blocksRaycasts = true;
            areaOfInterest.preferredWidth = size.x;
            areaOfInterest.preferredHeight = size.y;
            topBlocking.preferredHeight = position.y - size.y * 0.5f;
            leftBlocking.preferredWidth = position.x - size.x * 0.5f;
        }

        /// <summary>
        /// Turns off raycast blocking before deactivating, so the object is fully reset before the
        /// next Show.
        /// </summary>
        public void Hide()
        {
            canvasGroup.alpha = 0f;
            canvasGroup.blocksRaycasts = false;
            gameObject.SetActive(false);
        }
    }
}
