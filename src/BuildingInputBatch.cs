/*
 * Tracks which input slots of a building's current formula have been filled. Initialize builds one
 * BuildingInputResource per formula input. IsFull and the empty lists are cached snapshots rather
 * than live queries, so every change to a slot has to be followed by RecalculateEmptyResources.
 * AssignResource puts a resource in the first slot whose type Contains it, ConsumeResources
 * empties a full batch, and ReturnResources sends the filled slots back to the inventory.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Pelneno
{
    public class BuildingInputBatch
    {
        private List<BuildingInputResource> resourcesToFill;
        private List<BuildingInputResource> emptyResourcesToFill;
        private List<ResourceType> emptyResources;

        public List<BuildingInputResource> ResourcesToFill => resourcesToFill;
        public List<BuildingInputResource> EmptyResourcesToFill => emptyResourcesToFill;
        public List<ResourceType> EmptyResources => emptyResources;
        /// <summary>
        /// The value comes from the cached emptyResources, so it is only current after
        /// RecalculateEmptyResources.
        /// </summary>
        public bool IsFull => emptyResources.Count == 0;

        public BuildingInputBatch(ConversionFormula conversionFormula)
        {
            Initialize(conversionFormula);
        }

        public void Initialize(ConversionFormula conversionFormula)
        {
            // A fresh list replaces the old slots, and the new slot objects start without an
            // assigned UI slot.
            resourcesToFill = new List<BuildingInputResource>();
            foreach (ResourceType resource in conversionFormula.input)
            {
                resourcesToFill.Add(new BuildingInputResource(this, resource));
            }
            RecalculateEmptyResources();
        }

        public bool AssignResource(ResourceType resourceToAssign)
        {
            // Combined or None resource values are rejected, and so is any assignment once every
            // slot is filled.
            if (!resourceToAssign.HasSingleValue() || IsFull)
                return false;

            var suitableBatch = resourcesToFill.FirstOrDefault(r => r.resourceToFill.Contains(resourceToAssign));
            if (suitableBatch == null)
                return false;

            suitableBatch.Fill(resourceToAssign);
            RecalculateEmptyResources();
            return true;
        }

        public void TryToFillBatch()
        {
            GameLoopManager.Instance.Inventory.CanProvideInput(EmptyResources);
        }

        public bool ConsumeResources()
        {
            if (!IsFull)
                return false;
            
            // Each slot whose type is Citizens adds one to the returned-citizens count before it
            // is emptied.
            resourcesToFill.ForEach(r => {
                if(r.resourceToFill.Is(ResourceType.Citizens))
                    GameLoopManager.Instance.CitizensReturned++;
                r.Empty();
            });
            return true;
        }

        public void ReturnResources()
        {
            List<ResourceType> resources = new List<ResourceType>();
            foreach (var item in resourcesToFill)
            {
                if (item.IsFilled)
                {
                    resources.Add(item.resourceUsed);
                    UnityEngine.Debug.Log($"<color=yellow>Return Resource:</color> 1 {item.resourceUsed} was return to inventory.");
                    item.Empty();
                }
            }
            // With nothing filled there is nothing to give back, and the empty lists are left as
            // they were.
            if (resources.Count == 0)
                return;
            // RecalculateEmptyResources is passed to Inventory.Add as a delegate rather than being
            // called here.
            GameLoopManager.Instance.Inventory.Add(resources, RecalculateEmptyResources);
        }

        public void RecalculateEmptyResources()
        {
            // Both lists keep slot order, so slots A filled, B empty and C empty give
            // EmptyResources B, C.
            emptyResourcesToFill = resourcesToFill.Where(r => !r.IsFilled).ToList();
            emptyResources = emptyResourcesToFill.Select(r => r.resourceToFill).ToList();
        }
    }
}
