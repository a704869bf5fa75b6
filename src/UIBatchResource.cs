/*
 * Shows one resource label and, for input slots, tints it green when the bound
 * BuildingInputResource is filled and white otherwise.
 */
using System.Linq;
using TMPro;
using UnityEngine;

namespace Pelneno
{
    public class UIBatchResource : MonoBehaviour
    {
        [SerializeField] private TMP_Text text;

        private BuildingInputResource inputResource;

        public void Set(BuildingInputResource inputResource)
        {
            this.inputResource = inputResource;
            SetText(inputResource.resourceToFill);
            UpdateState();
        }

        public void SetText(ResourceType resourceType)
        {
            if (resourceType.HasSingleValue())
            {
                text.SetText(resourceType.ToString());
                return;
            }

            // Combined types are shortened to the capital letters of each value, so PotableWater
            // plus Energy reads "PW/E".
            var textMany = resourceType.SplitValues().Select((r) => string.Concat(r.ToString().Where(c => char.IsUpper(c)))).ToList();
            text.SetText(string.Join("/", textMany));
        }

        public void UpdateState()
        {
            // Output labels are set through SetText alone and have no input to track.
            if (inputResource == null) { return; }
            text.color = inputResource.IsFilled ? new Color(0, 1, 0) : new Color(1, 1, 1);
        }
    }
}
