/*
 * Shows the current date and the current event in the calendar popup. The event's icon and
 * description come from the events icon asset, an accident description gets the accident
 * building's title inserted, and the event's resource row appears only when the event yields a
 * resource.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Pelneno
{
    [RequireComponent(typeof(UI_Popup))]
    public class UI_CalendarPopup : MonoBehaviour
    {
        [Header("Components References")]
        [SerializeField] private TMP_Text monthNameTMP;
        [SerializeField] private UI_Popup popup;
        [SerializeField] private Image eventIconIMG;
        [SerializeField] private TMP_Text eventNameTMP;
        [SerializeField] private TMP_Text eventDescTMP;
        [SerializeField] private UI_PopupCollectedResource eventResource;

        [Header("Assets References")]
        [SerializeField] private UI_EventsIconsSO eventsIconsSO;

        private System.Collections.Generic.Dictionary<ResourceType, UI_PopupCollectedResource> collectedResources;

        public UI_Popup Popup => popup;

        public void UpdateInfo()
        {
            monthNameTMP.SetText(GameLoopManager.Instance.CurrentDate);

            UpdateEvent();
        }

        private void UpdateEvent()
        {
            EventType eventType = GameLoopManager.Instance.CurrentEvent;

            (Sprite icon, string desc) settings = eventsIconsSO.Get(eventType);

            Sprite icon = settings.icon;
            string desc = settings.desc;          

            if (eventType == EventType.Accident)
            {
                // The accident description is used as a format string, with the accident
                // building's title as its only argument.
                desc = string.Format(desc, GameLoopManager.Instance.accidentBuilding.config.title);
            }

            eventIconIMG.sprite = icon;

            eventNameTMP.SetText(eventType.ToString());
            eventDescTMP.SetText(desc);

            var resource = GameLoopManager.Instance.resourceFromEvent;

            // A None type means the event gives no resource, so the row is hidden rather than left
            // showing an earlier token.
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
