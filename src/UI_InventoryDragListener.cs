/*
 * Relays drag and click events from an inventory slot to the UI manager and to the slot's
 * UI_ResourceInventory; Initialize must run first, since every handler uses the references it
 * sets.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Pelneno
{
    public class UI_InventoryDragListener : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerClickHandler
    {
        private UI_Manager uiManager;
        private UI_ResourceInventory resourceInventory;

        public void Initialize(UI_ResourceInventory resourceInventory)
        {
            uiManager = GameLoopManager.Instance.UIManager;
            this.resourceInventory = resourceInventory;
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            if(resourceInventory.Value == 0)
            {
                // Clearing pointerDrag cancels the drag, so OnDrag and OnEndDrag are not called
                // for an empty slot and no token appears.
                eventData.pointerDrag = null;
                return;
            }

            uiManager.AttachDragResourceToken(resourceInventory.Type, eventData.position);
        }

        public void OnDrag(PointerEventData eventData)
        {
            uiManager.UpdateDragResourceTokenPosition(eventData.position);
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            // The slot's own position is passed as the screen point the token returns to.
            uiManager.DetachDragResourceToken(eventData.position, transform.position);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            resourceInventory.OnPointerClick();
        }
    }
}
