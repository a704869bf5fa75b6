/*
 * Shows the current event icon and date, refreshed on every new round, and opens a tooltip with
 * the event's name and description when its button is clicked. Start fills in the first round
 * straight away, then subscribes to the game loop's round event.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Pelneno
{
    public class UI_Calendar : MonoBehaviour
    {
        [Header("Component References")]

        [SerializeField] private Image iconIMG;
        [SerializeField] private TMP_Text dateTMP;
        [SerializeField] private Button button;
        [SerializeField] private RectTransform tooltipPositionRT;

        [Header("Assets References")]
        [SerializeField] private UI_EventsIconsSO eventsIconsSO;

        private string eventName;
        private string eventDescription;
        private UI_TooltipHandler tooltipHandler; 

        void Start()
        {
            OnNewRound(1);
            GameLoopManager.Instance.onNewRoundStarted += OnNewRound;
            button.onClick.AddListener(OnClick);

            tooltipHandler = new UI_TooltipHandler();
        }

        private void OnNewRound(int round)
        {
            // The name is stored here and the description in SetEventIcon; ShowTooltip combines
            // both when clicked.
            eventName = GameLoopManager.Instance.CurrentEvent.ToString();
            SetEventIcon(GameLoopManager.Instance.CurrentEvent);
            SetDate(GameLoopManager.Instance.CurrentDate);
        }

        private void SetEventIcon(EventType eventType)
        {
            Sprite sprite;
            (sprite, eventDescription) = eventsIconsSO.Get(eventType);

            if (eventType == EventType.Accident)
            {
                // Accident descriptions are format strings whose {0} receives the title of the
                // building the game loop marks as the accident site.
                eventDescription = string.Format(eventDescription, GameLoopManager.Instance.accidentBuilding.config.title);
            }

            iconIMG.sprite = sprite;
        }

        private void SetDate(string date)
        {
            dateTMP.SetText(date);
        }

        private void OnClick()
        {
            // Goes through the handler, so a second click while the tooltip is open hides it
            // instead.
            ShowTooltip(0);
        }

        public void ShowTooltip(float autoHideIn = 0)
        {
            string content = eventName + "\n\n" + eventDescription;
            tooltipHandler.Show(content, TooltipOrigin.TopRight, tooltipPositionRT.position, true, autoHideIn);
        }
    }
}
