/*
 * Displays a resource token: it stores a ResourceType and shows the matching sprite from a sprite
 * asset.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Pelneno
{
    public class UI_ResourceToken : MonoBehaviour
    {
        [SerializeField] private UI_ResourceTokensSpritesSO tokensSpritesSO;
        [SerializeField] private Image image;
        [SerializeField] private ResourceType type;

        private RectTransform rt;

        public ResourceType Type => type;
        /// <summary>
        /// Cached on first use; the as-cast gives null when the object has a plain Transform.
        /// </summary>
        public RectTransform RectTransform
        {
            get
            {
                if (rt == null)
                {
                    rt = transform as RectTransform;
                }
                return rt;
            }
        }

        /// <summary>
        /// Setting the type refreshes the image at once, so the sprite always matches the stored
        /// type.
        /// </summary>
        public void Set(ResourceType type)
        {
            this.type = type;
            Refresh();
        }

        /// <summary>
        /// Refresh can also be run from the inspector's context menu to preview the sprite.
        /// </summary>
        [ContextMenu("Refresh")]
        public void Refresh()
        {
            Sprite sprite = tokensSpritesSO.Get(type);
            image.sprite = sprite;
        }
    }
}
