/*
 * Creates one building panel per building under buildingsRT and updates the round counter, event
 * label and end screen. Initialize must run with the building list, and each panel gets
 * canvasScalerRT so it can place itself over its building on screen. UpdateInfo writes text such
 * as "Round 3" with the event name, and Won only activates the end screen object.
 */
using Cysharp.Threading.Tasks;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace Pelneno
{
    public class UIManager : MonoBehaviour
    {
        [SerializeField] private GameObject buildingUIPrefab;
        [SerializeField] private RectTransform buildingsRT;
        [SerializeField] private RectTransform canvasScalerRT;
        [SerializeField] private TMP_Text roundTMP;
        [SerializeField] private TMP_Text eventTMP;
        [SerializeField] private GameObject endScreen;

        public void Initialize(List<Building> buildings)
        {
            InitializeBuildings(buildings);
        }

        private void InitializeBuildings(List<Building> buildings)
        {
            foreach (Building building in buildings)
            {
                GameObject go = Instantiate(buildingUIPrefab, buildingsRT);
                UIBuilding uiBuilding = go.GetComponent<UIBuilding>();
                uiBuilding.Initialize(building, canvasScalerRT);
            }
        }

        public void UpdateInfo(int round, EventType eventType)
        {
            roundTMP.SetText(string.Format("Round {0}", round));
            eventTMP.SetText(string.Format("{0}", eventType));
        }

        public void Won()
        {
            endScreen.SetActive(true);
        }
    }
}
