/*
 * Fills the new-month popup each time it is about to show. The resources collected at the start of
 * the round appear as one row per type with its amount, and the current event shows its icon,
 * name, description and any resource it yields. Awake indexes the rows under the resources
 * container by type and hides them all before any update.
 */
using Cysharp.Threading.Tasks;
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Pelneno
{
    [RequireComponent(typeof(UI_Popup))]
    public class UI_NewMonthPopup : MonoBehaviour
    {
        [Header("Components References")]
        [SerializeField] private UI_Popup popup;
        [SerializeField] private RectTransform resourcesContainerRT;
        [SerializeField] private Image eventIconIMG;
        [SerializeField] private TMPro.TMP_Text eventNameTMP;
        [SerializeField] private TMPro.TMP_Text eventDescTMP;
        [SerializeField] private UI_PopupCollectedResource eventResource;
        [SerializeField] private HorizontalLayoutGroup eventTitleHorGroup;

        [Header("Assets References")]
        [SerializeField] private UI_EventsIconsSO eventsIconsSO;

        /// <summary>
        /// Rows under the container, keyed by their type; each type collected at round start must
        /// have a row, or the lookup throws.
        /// </summary>
        private Dictionary<ResourceType, UI_PopupCollectedResource> collectedResources;

        public UI_Popup Popup => popup;

        private void Awake()
        {
            GetCollectedResourcesComponents();

            // Hooked to OnBeforeShow, so the content is refreshed after the popup is activated but
            // before it fades in.
            popup.OnBeforeShow.AddListener(UpdateStats);
        }

        private void GetCollectedResourcesComponents()
        {
            collectedResources = new Dictionary<ResourceType, UI_PopupCollectedResource>();

            UI_PopupCollectedResource[] resources = resourcesContainerRT.GetComponentsInChildren<UI_PopupCollectedResource>();

            foreach (UI_PopupCollectedResource resource in resources)
            {
                collectedResources.Add(resource.Type, resource);

                resource.gameObject.SetActive(false);
            }
        }

        public async void UpdateStats(UI_Popup popup)
        {
            // The title layout group stays off while the texts change and is turned back on two
            // frames later, so its layout pass runs with the new name and icon.
            eventTitleHorGroup.enabled = false;

            UpdateCollectedResources();
            UpdateEvent();

            await UniTask.DelayFrame(2);

            eventTitleHorGroup.enabled = true;
        }

        private void UpdateCollectedResources()
        {
            List<ResourceType> remainingTokens = new List<ResourceType>(collectedResources.Keys);

            // Amounts come from resourcesCollectedAtStartOfRound; types not listed there stay in
            // remainingTokens and are hidden below.
            foreach (ResourceVariable resource in GameLoopManager.Instance.resourcesCollectedAtStartOfRound)
            {
                remainingTokens.Remove(resource.type);

                UI_PopupCollectedResource popupResource = collectedResources[resource.type];

                popupResource.gameObject.SetActive(true);
                popupResource.SetValue(resource.value);
            }

            foreach (ResourceType remainingToken in remainingTokens)
            {
                collectedResources[remainingToken].gameObject.SetActive(false);
            }
        }

        private void UpdateEvent()
        {
            EventType eventType = GameLoopManager.Instance.CurrentEvent;

            (Sprite icon, string desc) settings = eventsIconsSO.Get(eventType);

            Sprite icon = settings.icon;
            string desc = settings.desc;

            // The accident description takes the accident building's title as its format argument.
            if (eventType == EventType.Accident)
            {
                desc = string.Format(desc, GameLoopManager.Instance.accidentBuilding.config.title);
            }

            eventIconIMG.sprite = icon;

            eventNameTMP.SetText(eventType.ToString());
            eventDescTMP.SetText(desc);

            var resource = GameLoopManager.Instance.resourceFromEvent;

            // A None type means the event yields no resource, so its row is hidden.
            if (resource.type == ResourceType.None)
            {
                eventResource.gameObject.SetActive(false);
            }
            else
            {
                eventResource.gameObject.SetActive(true);

                eventResource.SetToken(resource.type);
                eventResource.SetValue(resource.value);
            }
        }
    }
}
