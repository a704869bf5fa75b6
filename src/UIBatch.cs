/*
 * Builds the row of resource labels for one building's input batch and keeps its Assign and Return
 * buttons in step with the batch and the inventory. Initialize stores the building and its
 * InputBatch, creates the label list, then runs SetupResources and SetupButtons, and finally hooks
 * the inventory's OnChange so button state follows stock changes. Button clicks change the batch
 * and then recolor the labels through UpdateResourcesFullfillment.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Pelneno
{
    public class UIBatch : MonoBehaviour
    {
        [SerializeField] private GameObject resourcePrefab;
        [SerializeField] private RectTransform resourcesParent;
        [SerializeField] private RectTransform outputParent;
        [SerializeField] private Button assignBtn;
        [SerializeField] private Button returnBtn;

        /// <summary>
        /// Holds both input and output labels; CleanUpResources destroys every entry here, so the
        /// list must exist before SetupResources runs.
        /// </summary>
        List<UIBatchResource> resourcesUI;
        private BuildingInputBatch batch;
        private Building building;

        public void Initialize(Building building, int batchIndex)
        {
            this.building = building;
            batch = building.InputBatch;
            resourcesUI = new List<UIBatchResource>();

            SetupResources();
            SetupButtons();

            GameLoopManager.Instance.Inventory.OnChange.AddListener(OnInventoryChange);
        }

        public void SetupResources()
        {
            // Rebuilding from scratch lets the owning view call this again whenever the batch
            // changes without stacking duplicate labels.
            CleanUpResources();

            foreach (BuildingInputResource input in batch.ResourcesToFill)
            {
                UIBatchResource uiResource = Instantiate(resourcePrefab, resourcesParent).GetComponent<UIBatchResource>();
                uiResource.Set(input);
                resourcesUI.Add(uiResource);
            }

            // Output labels get text only and no BuildingInputResource, so their UpdateState calls
            // leave their color alone.
            foreach (ResourceType output in building.OutputResources)
            {
                UIBatchResource uiResource = Instantiate(resourcePrefab, outputParent).GetComponent<UIBatchResource>();
                uiResource.SetText(output);
                resourcesUI.Add(uiResource);
            }

            UpdateButtonsState();
        }

        private void SetupButtons()
        {
            assignBtn.onClick.AddListener(AssignResources);
            returnBtn.onClick.AddListener(ReturnResources);

            UpdateButtonsState();
        }

        private void CleanUpResources()
        {
            if (resourcesUI.Count == 0)
            {
                return;
            }

            for (int i = resourcesUI.Count - 1; i >= 0; i--)
            {
                Destroy(resourcesUI[i].gameObject);
            }
            // Destroy only queues removal, so the list is cleared to drop the references at once.
            resourcesUI.Clear();
        }

        private void AssignResources()
        {
            if (batch.IsFull)
            {
                return;
            }

            batch.TryToFillBatch();
            UpdateResourcesFullfillment();
        }

        private void ReturnResources()
        {
            batch.ReturnResources();
            UpdateResourcesFullfillment();
        }

        private void OnInventoryChange()
        {
            UpdateButtonsState();
        }

        public void UpdateButtonsState()
        {
            UpdateAssignButton();
            UpdateReturnButton();
        }

        private void UpdateAssignButton()
        {
            assignBtn.interactable = !batch.IsFull && GameLoopManager.Instance.Inventory.CanProvideInput(batch.EmptyResources);
        }

        private void UpdateReturnButton()
        {
            // Enabled once at least one slot holds a resource: with 3 to fill and 2 still empty, 2
            // < 3 turns it on, and with all 3 empty it stays off.
            returnBtn.interactable = batch.EmptyResources.Count < batch.ResourcesToFill.Count;
        }

        public void UpdateResourcesFullfillment()
        {
            resourcesUI.ForEach((r) => r.UpdateState());
        }
    }
}
