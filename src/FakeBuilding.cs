/*
 * A building whose outputs are granted directly instead of produced by conversion. Setting its UI
 * building switches the animator into fake mode, swaps the collect animation ID, then waits two
 * frames before raising OnUISetup. SetConvertedResources fills the collectable list with amount
 * copies of one type, informs the inventory UI and turns on the reward animation.
 */
using System;
using Cysharp.Threading.Tasks;
using System.Linq;
using UnityEngine;

namespace Pelneno
{
    public class FakeBuilding : Building
    {
        public Action OnUISetup;

        private int animatorRewardHash;
        public override void Initialize()
        {
            base.Initialize();
            animatorRewardHash = Animator.StringToHash("reward");
        }

        protected async override void SetUiBuilding(UI_Building uiBuilding)
        {
            base.SetUiBuilding(uiBuilding);
            UiBuilding.Animator.SetBool("fake", true);
            UiBuilding.animatorCollectID = Animator.StringToHash("collectOnFake");
            // Because the method is async void, the UiBuilding setter returns before this
            // two-frame wait ends.
            await UniTask.DelayFrame(2);
            OnUISetup?.Invoke();
        }

        public void SetConvertedResources(ResourceType type, int amount)
        {
            convertedResources = new();
            for (int i = 0; i < amount; i++) 
            {
                convertedResources.Add(type);
            }
            GameLoopManager.Instance.UIManager.InformInventoryForResourcesToCollect(convertedResources);
            // Only distinct types go to the token display, so three copies of one type show a
            // single token.
            UiBuilding.UpdateRewardResourceTokens(convertedResources.Distinct().ToList());
            hasConvertedResources = true;
            UiBuilding.Animator.SetBool(animatorRewardHash, true);
        }
    }
}
