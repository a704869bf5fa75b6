/*
 * Fills the building info popup from a Building. It sizes the popup for the building type, shows
 * which resource types the building consumes and how many of each it produces, and sets its title
 * and description. Awake indexes the consumption tokens by type and collects the production rows;
 * UpdateInfo then toggles and fills them, so it must run after Awake.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

namespace Pelneno
{
    [RequireComponent(typeof(UI_Popup))]
    public class UI_BuildingPopup : MonoBehaviour
    {
        [Header("Components References")]
        [SerializeField] private UI_Popup popup;
        [SerializeField] private RectTransform innerPopupRT;
        [SerializeField] private RectTransform consumptionContainerRT;        
        [SerializeField] private RectTransform productionContainerRT;
        [SerializeField] private TMP_Text buildingNameTMP;
        [SerializeField] private TMP_Text buildingDescTMP; 
        
        private Building building;

        private RectTransform descRT;

        /// <summary>
        /// Consumption tokens under the container, keyed by their type; Add throws if two children
        /// share a type.
        /// </summary>
        private Dictionary<ResourceType, UI_ResourceToken> consumptionResources;
        /// <summary>
        /// Production rows reused in order: the first ones are filled for the current building and
        /// the rest are hidden.
        /// </summary>
        private List<UI_PopupCollectedResource> productionResources;

        public UI_Popup Popup => popup;

        private void Awake()
        {
            descRT = buildingDescTMP.transform as RectTransform;

            GetCollectedResourcesComponents();
            GetProductionResourcesComponents();
        }

        private void GetCollectedResourcesComponents()
        {
            consumptionResources = new Dictionary<ResourceType, UI_ResourceToken>();

            UI_ResourceToken[] tokens = consumptionContainerRT.GetComponentsInChildren<UI_ResourceToken>();

            foreach (UI_ResourceToken token in tokens)
            {
                consumptionResources.Add(token.Type, token);

                // Tokens are refreshed, then hidden, so that only the types a building consumes
                // appear once UpdateInfo runs.
                token.Refresh();

                token.gameObject.SetActive(false);
            }
        }

        private void GetProductionResourcesComponents()
        {
            productionResources = new List<UI_PopupCollectedResource>(productionContainerRT.GetComponentsInChildren<UI_PopupCollectedResource>());
        }

        public void UpdateInfo(Building building)
        {
            this.building = building;

            UpdateHeight();

            UpdateConsumptionResources();
            UpdateProductionResources();

            UpdateBuildingInfo();
        }

        private void UpdateHeight()
        {            
            // Defaults used for any building type not listed below; the popup and its description
            // box are resized together.
            float height = 1250;
            float descHeight = 165;

            switch (building.Type)
            {
                case BuildingType.DesalinationPlant:
                    height = 1700;
                    descHeight = 600;
                    break;

                case BuildingType.Farm:
                    height = 1650;
                    descHeight = 550;
                    break;

                case BuildingType.City:
                    height = 1455;
                    descHeight = 360;
                    break;

                case BuildingType.WasteWaterTreatmentPlant:
                    height = 1760;
                    descHeight = 660;
                    break;
                case BuildingType.PurificationCenter:
                    height = 1305;
                    descHeight = 220;
                    break;
            }

            innerPopupRT.sizeDelta = new Vector2(innerPopupRT.sizeDelta.x, height);
            descRT.sizeDelta = new Vector2(descRT.sizeDelta.x, descHeight);
        }

        private void UpdateBuildingInfo()
        {
            buildingNameTMP.SetText(building.config.title);
            // Turns a literal backslash-n in the configured text into a real line break.
            buildingDescTMP.SetText(building.config.description.Replace("\\n", "\n"));
        }

        private void UpdateProductionResources()
        {
            // Counts repeats in OutputResources: for example, outputs [A, A, B] give A 2 and B 1,
            // shown on two rows.
            Dictionary<ResourceType, ResourceVariable> resources = new Dictionary<ResourceType, ResourceVariable>();

            foreach (ResourceType resource in building.OutputResources)
            {
                if (!resources.ContainsKey(resource))
                {
                    resources.Add(resource, new ResourceVariable(resource, 0));
                }

                resources[resource].value++;
            }

            int index = 0;

            foreach (KeyValuePair<ResourceType, ResourceVariable> resource in resources)
            {
                productionResources[index].gameObject.SetActive(true);

                productionResources[index].SetToken(resource.Key);
                productionResources[index].SetValue(resource.Value.value);

                index++;
            }

            // Rows beyond the number of distinct outputs are hidden, so values from a previously
            // shown building do not stay visible.
            for (int i = index; i < productionResources.Count; i++)
            {
                productionResources[i].gameObject.SetActive(false);
            }
        }

        private void UpdateConsumptionResources()
        {
            // Starts with every token type and removes each consumed one; whatever is left is
            // hidden at the end.
            List<ResourceType> remainingTokens = new List<ResourceType>(consumptionResources.Keys);

            List<ResourceType> consumptionTypes = building.InputBatch.ResourcesToFill.Select(r => r.resourceToFill).Distinct().ToList();

            // A slot type made of several values is replaced by its single values, so an input
            // accepting A or B shows both the A and the B token.
            List<ResourceType> newIngredients = consumptionTypes.FindAll(r => !r.HasSingleValue()).ToList();

            foreach (ResourceType newIngredient in newIngredients)
            {
                consumptionTypes.Remove(newIngredient);

                consumptionTypes.AddRange(newIngredient.SplitValues());
            }

            // Distinct is applied again because a split can yield a type that is also consumed on
            // its own.
            consumptionTypes = consumptionTypes.Distinct().ToList();

            foreach (ResourceType consumptionType in consumptionTypes)
            {
                remainingTokens.Remove(consumptionType);

                // Every consumed type needs a matching token under the container, or this lookup
                // throws.
                consumptionResources[consumptionType].gameObject.SetActive(true);
            }

            foreach (ResourceType remainingToken in remainingTokens)
            {
                consumptionResources[remainingToken].gameObject.SetActive(false);
            }
        }
    }
}
