using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Pelneno
{
    public class UIBuilding : MonoBehaviour
    {
        [SerializeField] private GameObject batchPrefab;
        [SerializeField] TMP_Text nameTMP;

        private RectTransform rectTransform;
        private Building building;
        private RectTransform canvasScalerRT;
        private HorizontalLayoutGroup horizontalLayout;

        private List<UIBatch> batches;

        public void Initialize(Building building, RectTransform canvasScalerRT)
        {
            this.building = building;
            this.canvasScalerRT = canvasScalerRT;
            this.rectTransform = (RectTransform)transform;

            nameTMP.SetText(building.config.type.ToString());
            horizontalLayout = GetComponent<HorizontalLayoutGroup>();

            CreateBatches();
            UpdatePosition();

            building.OnBatchUpdated.AddListener(OnBatchesUpdated);
        }

        private void CreateBatches()
        {
            batches = new List<UIBatch>();

            // The batch index is passed in, but every UIBatch reads the same building.InputBatch.
            for (int i = 0; i < building.config.numberOfSlots; i++)
            {
                UIBatch uiBatch = Instantiate(batchPrefab, transform).GetComponent<UIBatch>();
                uiBatch.Initialize(building, i);
                batches.Add(uiBatch);
            }
        }

        private void UpdatePosition()
        {
            // prevent it to be updated every frame as elements are not supposed to be spawned after game initialization
            // as far as I can tell, they will always stay in a fixed place
            Vector3 screenPosition = Camera.main.WorldToScreenPoint(building.transform.position);
            // A screen point is normalised to 0..1 and scaled to canvas units, so x=960 of 1920 on
            // a 1600-wide canvas gives 800.
            Vector2 anchored = new Vector2(screenPosition.x / Camera.main.pixelWidth, screenPosition.y / Camera.main.pixelHeight);
            rectTransform.anchoredPosition = new Vector2(anchored.x * canvasScalerRT.sizeDelta.x, anchored.y * canvasScalerRT.sizeDelta.y);
        }

        private void OnBatchesUpdated()
        {
            foreach (UIBatch batch in batches)
            {
                batch.SetupResources();
            }
        }

        IEnumerator RefreshUI()
        {
            // Wait until end of frame because components like lerp have their update function in monobehavior update 
            // That means it won't be completed if called right after
            yield return new WaitForEndOfFrame();
            // Forces the layout after a frame so that sizes changed during Update are taken into
            // account.
            horizontalLayout.SetLayoutHorizontal();
            LayoutRebuilder.ForceRebuildLayoutImmediate(rectTransform);
        }
    }
}
