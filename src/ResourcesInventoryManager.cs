/*
 * Wraps a ResourcesInventory and moves resources between it and building input slots, announcing
 * changes through OnChange. CanProvideInput and CheckBuildingInputAvailability only test against a
 * copy of the inventory, while ProvideInput and ReturnInput, with their per-slot helpers, change
 * the real inventory and animate the slots. OnChange is raised only while the game is in
 * GameState.Round; per-resource listeners are attached to the inner inventory instead.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using Cysharp.Threading.Tasks;
using System;

namespace Pelneno
{
    public class ResourcesInventoryManager
    {
        private ResourcesInventory inventory;

        /// <summary>
        /// Raised by FireChangeEvent; UI_Building listens here to refresh slot availability after
        /// each change.
        /// </summary>
        public UnityEvent OnChange = new UnityEvent();

        public ResourcesInventoryManager(ResourcesInventoryState startingInventory)
        {
            inventory = new ResourcesInventory(startingInventory);
        }

        /// <summary>
        /// skipFiringEvent lets a caller make several adds and announce them once.
        /// </summary>
        public void Add(ResourceType type, int value = 1, bool skipFiringEvent = false)
        {
            inventory.Add(type, value);

            if (!skipFiringEvent)
            {
                FireChangeEvent();
            }
        }

        /// <summary>
        /// The callback runs after all adds and before OnChange fires.
        /// </summary>
        public void Add(List<ResourceType> types, Action callback = null)
        {
            foreach (var type in types)
            {
                inventory.Add(type);
            }

            if (callback != null)
            {
                callback();
            }

            FireChangeEvent();
        }

        public void Substract(ResourceType type, int value = 1)
        {
            // A subtraction that would go below zero is dropped with no event: holding 2 and
            // subtracting 3 changes nothing.
            if (inventory.Get(type) < value)
            {
                return;
            }

            inventory.Substract(type, value);
            FireChangeEvent();
        }

        public int Get(ResourceType type)
        {
            return inventory.Get(type);
        }

        public void ListenToResourceChanges(ResourceType type, UnityAction<int> onChangeCallback)
        {
            inventory.ListenToResourceChanges(type, onChangeCallback);
        }

        /// <summary>
        /// Works on a copy, so the real inventory is untouched; each entry takes one unit, so
        /// listing a type twice needs two units in stock.
        /// </summary>
        public bool CanProvideInput(List<ResourceType> input)
        {
            var inventoryCopy = inventory.GetCopy();

            foreach (var resourceType in input)
            {
                if (resourceType.HasSingleValue())
                {
                    if (inventoryCopy.Get(resourceType) == 0)
                    {
                        return false;
                    }

                    inventoryCopy.Substract(resourceType, 1);
                }
                else
                {
                    // For an entry that accepts several types, the member with the highest enum
                    // value is tried first and the first one in stock is taken.
                    var values = resourceType.SplitValues().OrderByDescending(r => (int)r).ToList();
                    var valueFound = false;

                    foreach (var value in values)
                    {
                        if (inventoryCopy.Get(value) != 0)
                        {
                            inventoryCopy.Substract(value, 1);
                            valueFound = true;
                            break;
                        }
                    }

                    if (!valueFound)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Unlike CanProvideInput it does not stop at the first gap: every empty slot gets its own
        /// availability flag, so the UI can mark each missing input; already filled slots take
        /// nothing from the copy.
        /// </summary>
        public bool CheckBuildingInputAvailability(BuildingInputBatch inputBatch)
        {
            var hasAll = true;
            var inventoryCopy = inventory.GetCopy();

            foreach (var buildingInput in inputBatch.EmptyResourcesToFill)
            {
                var values = buildingInput.resourceToFill.SplitValues().OrderByDescending(r => (int)r).ToList();
                var valueFound = false;

                foreach (var value in values)
                {
                    if (inventoryCopy.Get(value) != 0)
                    {
                        inventoryCopy.Substract(value, 1);
                        valueFound = true;
                        break;
                    }
                }

                buildingInput.UpdateSlotAvailability(valueFound);

                if (!valueFound)
                {
                    hasAll = false;
                }
            }

            return hasAll;
        }

        public async UniTask ProvideInput(BuildingInputBatch inputBatch)
        {
            var tasks = new List<UniTask>();

            foreach (var buildingInput in inputBatch.EmptyResourcesToFill)
            {
                // Each call runs synchronously up to its first await, so the subtraction and Fill
                // happen here, before the batch is recalculated.
                tasks.Add(ProvideInputResource(buildingInput));
            }

            inputBatch.RecalculateEmptyResources();

            // OnChange fires as soon as the inventory has changed, before the slot animations
            // finish.
            FireChangeEvent();
            await UniTask.WhenAll(tasks);
        }

        public async UniTask ProvideInputResource(BuildingInputResource inputResource, bool fireChange = false)
        {
            // Uses the same highest-value-first pick as the availability check; if no member is in
            // stock, the slot is filled with ResourceType.None.
            var values = inputResource.resourceToFill.SplitValues().OrderByDescending(r => (int)r).ToList();
            var resourceType = ResourceType.None;

            foreach (var value in values)
            {
                if (inventory.Get(value) != 0)
                {
                    inventory.Substract(value);
                    resourceType = value;
                    break;
                }
            }

            inputResource.Fill(resourceType, false);
            await inputResource.AnimateSlot(BuildingResourceAnimationType.FromInventory);

            // Single-slot callers pass true to recalculate the batch and notify; batch callers
            // leave it false and do both once themselves.
            if (fireChange)
            {
                inputResource.TriggerInputBatchRecalculation();
                FireChangeEvent();
            }
        }

        public async UniTask ReturnInput(BuildingInputBatch inputBatch)
        {
            var tasks = new List<UniTask>();

            // Only filled slots are returned; all animations are awaited before the batch is
            // recalculated and OnChange fires.
            foreach (var buildingInput in inputBatch.ResourcesToFill)
            {
                if (buildingInput.IsFilled)
                {
                    tasks.Add(ReturnInputResource(buildingInput));
                }
            }

            await UniTask.WhenAll(tasks);
            inputBatch.RecalculateEmptyResources();
            FireChangeEvent();
        }

        public async UniTask ReturnInputResource(BuildingInputResource inputResource, bool fireChange = false)
        {
            // The animation runs first, so the inventory is credited only when the token arrives.
            await inputResource.AnimateSlot(BuildingResourceAnimationType.ToInventory);

            // The slot's recorded resourceUsed goes back, not resourceToFill, so a slot accepting
            // several waters returns the one it took.
            inventory.Add(inputResource.resourceUsed);
            inputResource.Empty();

            if (fireChange)
            {
                inputResource.TriggerInputBatchRecalculation();
                FireChangeEvent();
            }
        }

        private void FireChangeEvent()
        {
            // Outside a round, changes are applied but not broadcast.
            if (GameLoopManager.Instance.GameState != GameState.Round)
            {
                return;
            }

            OnChange?.Invoke();
        }
    }
}
