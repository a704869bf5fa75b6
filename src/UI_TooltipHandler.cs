/*
 * Per-owner toggle for one tooltip: Show opens one through UIManager and remembers it, a further
 * Show hides it instead, and its OnHide clears the reference so the next Show opens a tooltip
 * again.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Pelneno
{
    public class UI_TooltipHandler
    {
        private UI_Tooltip tooltip;

        public async void Show(string content, 
            TooltipOrigin origin, 
            Vector3 position, 
            bool useMasterTooltip = true, 
            float autoHideIn = 0)
        {
            if (tooltip != null)
            {
                tooltip.Hide();
                return;
            }

            tooltip = await GameLoopManager.Instance.UIManager.ShowTooltip(content, origin, position, true, autoHideIn);
            tooltip.OnHide.AddListener(OnTooltipHidden);
        }

        private void OnTooltipHidden(UI_Tooltip hiddenTooltip = null)
        {
            // The listener is removed before the reference is cleared, since the next Show adds it
            // again.
            tooltip.OnHide.RemoveListener(OnTooltipHidden);
            tooltip = null;
        }
    }
}
