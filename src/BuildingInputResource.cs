/*
 * Models one input slot of a building's batch: the resource type it accepts, the resource actually
 * placed in it, and a filled flag. It keeps a link back to its batch, so a fill can ask the batch
 * to refresh its empty lists. It also holds an optional UI slot that it updates on fill, on
 * availability changes and during animations. Fill only triggers that refresh when informBatch is
 * true; otherwise the caller has to do it.
 */
using Cysharp.Threading.Tasks;

namespace Pelneno
{
    public class BuildingInputResource
    {
        public ResourceType resourceToFill;
        public ResourceType resourceUsed;
        
        private bool filled;
        private BuildingInputBatch inputBatch;
        private UI_BuildingInputSlot assignedSlot;
        public bool IsFilled => filled;
        /// <summary>
        /// This property can only be written from outside, and fills and animations use whichever
        /// UI slot was last set here.
        /// </summary>
        public UI_BuildingInputSlot AssignedSlot { set => assignedSlot = value; }

        public BuildingInputResource(BuildingInputBatch inputBatch, ResourceType resourceType)
        {
            this.inputBatch = inputBatch;
            ChangeResource(resourceType);
        }

        public void ChangeResource(ResourceType resourceType)
        {
            resourceToFill = resourceType;
            // Changing the accepted type also clears the current content, without refreshing the
            // batch.
            Empty();
        }

        public void Fill(ResourceType resourceType, bool informBatch = false)
        {
            resourceUsed = resourceType;    
            filled = true;
            // A slot with no UI still fills; only the token update is skipped.
            if (assignedSlot != null)
                assignedSlot.UpdateResourceTokenState();
            if(informBatch)
                TriggerInputBatchRecalculation() ;
        }

        public void TriggerInputBatchRecalculation()
        {
            inputBatch.RecalculateEmptyResources();
        }

        public void Empty()
        {
            // Empty does not tell the batch, so callers refresh it themselves.
            resourceUsed = ResourceType.None;
            filled = false;
        }

        public void UpdateSlotAvailability(bool availability)
        {
            // Any exception from the slot call, including one from a missing assigned slot, is
            // logged and then ignored.
            try
            {
                assignedSlot.SetResourceAvailability(availability);
            }
            catch (System.Exception)
            {
                UnityEngine.Debug.Log("Null reference");
            }
        }
        
        public async UniTask AnimateSlot(BuildingResourceAnimationType animationType)
        {
            switch (animationType)
            {
                // The sound order depends on direction: the removal sound plays as the token
                // starts toward the inventory, while the add sound plays only after a token has
                // arrived from it.
                case BuildingResourceAnimationType.ToInventory:
                    AudioManager.Instance.PlayResourceRemoved();
                    await assignedSlot.AnimateToInventory();
                    break;
                case BuildingResourceAnimationType.FromInventory:
                    await assignedSlot.AnimateFromInventory();
                    AudioManager.Instance.PlayResourceAdded();
                    break;
                // Moves to conversion play no sound.
                case BuildingResourceAnimationType.ToConversion:
                    await assignedSlot.AnimateToConversion();
                    break;
            }
        }
    }
}
