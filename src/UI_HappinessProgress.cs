/*
 * Shows the player's happiness as a progress bar with a face icon and a star, plus up to three
 * penalty marks. Start reads the goal and the bar's full width, then subscribes OnHappinessChange
 * to happiness changes in the inventory and OnPenaltyChange to the game loop's penalty event. A
 * happiness change resizes two stacked bar images, one at once and one by tween. When the tween
 * ends, UpdateVisuals picks the sprites and VictoryCheck ends the game once the goal is reached.
 * Reaching three penalties switches the background, star and face to their red sprites.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Pelneno
{
    public class UI_HappinessProgress : MonoBehaviour
    {
        [Header("Components References")]
        [SerializeField]
        private Image backgroundIMG = default;

        [SerializeField]
        private Image progressBarChangeIMG = default;

        [SerializeField]
        private Image progressBarIMG = default;

        [SerializeField]
        private Image starIMG = default;

        [SerializeField]
        private Image happinessIconIMG = default;

        [SerializeField]
        private Image penalty1IMG = default;

        [SerializeField]
        private Image penalty2IMG = default;

        [SerializeField]
        private Image penalty3IMG = default;

        [SerializeField]
        private RectTransform penaltyTooltipOriginRT = default;

        [SerializeField]
        private RectTransform descTooltipOriginRT = default;

        [Header("Sprites References")]
        [SerializeField]
        private Sprite backgroundSpriteWhite = default;

        [SerializeField]
        private Sprite backgroundSpriteRed = default;

        [SerializeField]
        private Sprite starSpriteWhite = default;

        [SerializeField]
        private Sprite starSpriteRed = default;

        [SerializeField]
        private Sprite progressBarSpriteYellow = default;

        [SerializeField]
        private Sprite progressBarSpriteOrange = default;

        [SerializeField]
        private Sprite progressBarSpriteRed = default;

        [SerializeField]
        private Sprite happinessSpriteSad = default;

        [SerializeField]
        private Sprite happinessSpriteSmily = default;

        [SerializeField]
        private Sprite happinessSpriteHappy = default;

        [SerializeField]
        private Sprite happinessSpriteSadRed = default;

        [SerializeField]
        private Sprite happinessSpriteSmilyRed = default;

        [SerializeField]
        private Sprite happinessSpriteHappyRed = default;

        [Header("Other References")]
        [SerializeField]
        private TextsSO textsSO = default;

        /// <summary>
        /// Seconds the bar takes to tween to a new happiness width.
        /// </summary>
        private float animationDuration = 1f;

        /// <summary>
        /// Base seconds for a penalty mark's scale tween; a new mark uses 80% of it to grow and 20%
        /// to settle.
        /// </summary>
        private float penaltyDuration = .3f;

        int happinessGoal = 0;
        int currentHappiness = 0;

        /// <summary>
        /// Penalty marks currently shown; AddPenalty and RemovePenalties keep it in step with the
        /// images scaled up in penalties.
        /// </summary>
        int happinessPenalties = 0;
        List<Image> penalties = null;

        bool HasReachPenaltiesLimit => happinessPenalties >= 3;

        /// <summary>
        /// Happiness over goal, set only in OnHappinessChange and read by the face icon;
        /// UpdateProgressBar computes its own ratio from currentHappiness instead.
        /// </summary>
        float progression;
        float progressBarFullWidth;

        Color whiteColor, redColor, transparentColor;

        UI_TooltipHandler penaltyTooltipHandler;
        UI_TooltipHandler descTooltipHandler;

        void Start()
        {
            // The parent container's width is taken as the width of a full bar, so bar widths are
            // scaled against it.
            RectTransform progressBarContainerRT = progressBarIMG.transform.parent as RectTransform;
            progressBarFullWidth = progressBarContainerRT.sizeDelta.x;

            // Order matters: index i holds the mark for penalty count i + 1.
            penalties = new List<Image> { penalty1IMG, penalty2IMG, penalty3IMG };

            happinessGoal = GameLoopManager.Instance.HappinessGoal;

            whiteColor = Color.white;
            redColor = new Color(0.8823f, 0.149f, 0.149f, 1f);
            transparentColor = new Color(1f, 1f, 1f, 0f);

            GameLoopManager.Instance.Inventory.ListenToResourceChanges(ResourceType.Happiness, OnHappinessChange);
            GameLoopManager.Instance.OnPenaltyChanged.AddListener(OnPenaltyChange);

            // Draws the starting state before any change arrives; progression and happiness are
            // still 0 here, so the face starts sad and the bar red.
            UpdateVisuals();

            penaltyTooltipHandler = new UI_TooltipHandler();
            descTooltipHandler = new UI_TooltipHandler();
        }

        #region Visuals

        void UpdateVisuals()
        {
            UpdateProgressBar();
            UpdateBackgroundImage();
            UpdateHappinessIcon();
            UpdateStarIcon();
        }

        void UpdateProgressBar()
        {
            // Picks the fill sprite by ratio: with a goal of 200 and happiness 80, 0.4 falls in
            // the orange band (above 0.25, at most 0.5).
            var progress = (float)currentHappiness / happinessGoal;

            if (progress <= 0.25)
            {
                progressBarIMG.sprite = progressBarSpriteRed;
            }
            else if (progress <= 0.5)
            {
                progressBarIMG.sprite = progressBarSpriteOrange;
            }
            else
            {
                progressBarIMG.sprite = progressBarSpriteYellow;
            }
        }

        void UpdateBackgroundImage()
        {
            backgroundIMG.sprite = HasReachPenaltiesLimit ? backgroundSpriteRed : backgroundSpriteWhite;
        }

        void UpdateStarIcon()
        {
            starIMG.sprite = HasReachPenaltiesLimit ? starSpriteRed : starSpriteWhite;
        }

        void UpdateHappinessIcon()
        {
            if (HasReachPenaltiesLimit)
            {
                SetHappinessIconBasedOnCurrentValue(happinessSpriteSadRed, happinessSpriteSmilyRed, happinessSpriteHappyRed);
            }
            else
            {
                SetHappinessIconBasedOnCurrentValue(happinessSpriteSad, happinessSpriteSmily, happinessSpriteHappy);
            }
        }

        void SetHappinessIconBasedOnCurrentValue(Sprite sadSprite, Sprite smilySprite, Sprite happySprite)
        {
            // Thresholds: 0.49 or less is sad, up to 0.74 is smily, anything above is happy; for
            // example 0.6 shows the smily sprite.
            if (progression <= 0.49)
            {
                happinessIconIMG.sprite = sadSprite;
            }
            else if (progression <= 0.74)
            {
                happinessIconIMG.sprite = smilySprite;
            }
            else
            {
                happinessIconIMG.sprite = happySprite;
            }
        }

        #endregion

        #region Penalties

        void OnPenaltyChange(int newPenalties)
        {
            // A count of 0 clears all marks; any other value is treated as the new total and
            // passed to AddPenalty.
            if (newPenalties == 0)
            {
                RemovePenalties();
            }
            else
            {
                AddPenalty(newPenalties);
            }

            UpdateVisuals();
        }

        void RemovePenalties()
        {
            if (happinessPenalties == 0)
            {
                return;
            }

            // Shrinks every shown mark to scale 0, last first.
            for (int i = happinessPenalties - 1; i >= 0; i--)
            {
                penalties[i].rectTransform.DOScale(0f, penaltyDuration);
            }

            happinessPenalties = 0;
        }

        void AddPenalty(int newPenalties)
        {
            // Ignores a repeat of the current count and any count beyond the three images, which
            // would index past the list.
            if (newPenalties == happinessPenalties || newPenalties > penalties.Count)
            {
                return;
            }

            // Only the mark for the new count animates: a count of 2 pops penalty2IMG to 1.2 over
            // 0.24 s, then settles it to 1 over 0.06 s.
            penalties[newPenalties - 1].rectTransform.DOScale(1.2f, penaltyDuration * .8f)
                .OnComplete(() =>
                {
                    penalties[newPenalties - 1].rectTransform.DOScale(1f, penaltyDuration * .2f);
                });

            happinessPenalties = newPenalties;
        }

        #endregion

        #region Happiness

        void OnHappinessChange(int newHappiness)
        {
            // Unchanged values do nothing, so no tween starts.
            if (newHappiness == currentHappiness)
            {
                return;
            }

            // With a goal of 200, a full width of 400 and new happiness 50, progression is 0.25
            // and the target width is 100.
            progression = (float)newHappiness / happinessGoal;
            float progressionWidth = progression * progressBarFullWidth;

            // On a loss the main bar snaps to the new width while the red change bar shrinks from
            // the old width, showing the lost part in red; on a gain the white change bar jumps
            // ahead and the main bar grows into it.
            if (newHappiness < currentHappiness)
            {
                progressBarChangeIMG.color = redColor;
                AnimateHappinessChange(progressBarIMG.rectTransform, progressBarChangeIMG.rectTransform, progressionWidth);
            }
            else
            {
                progressBarChangeIMG.color = whiteColor;
                AnimateHappinessChange(progressBarChangeIMG.rectTransform, progressBarIMG.rectTransform, progressionWidth);
            }

            // Stored after the tween starts; the completion callback runs later, so VictoryCheck
            // sees this new value.
            currentHappiness = newHappiness;
        }

        void AnimateHappinessChange(RectTransform immediateChangeRT, RectTransform animatedChangeRT, float newWidth)
        {
            Vector2 newSize = new Vector2(newWidth, immediateChangeRT.sizeDelta.y);
            immediateChangeRT.sizeDelta = newSize;

            animatedChangeRT.DOSizeDelta(newSize, animationDuration)
            .OnComplete(() =>
            {
                // Hides the change bar once both bars share the same width.
                progressBarChangeIMG.color = transparentColor;
                UpdateVisuals();

                VictoryCheck();
            });
        }

        void VictoryCheck()
        {
            if (currentHappiness < happinessGoal)
            {
                return;
            }

            GameLoopManager.Instance.GameEnded();
        }

        #endregion

        #region Tooltips

        public void ShowPenaltyTooltip()
        {
            string content = "Your strike meter.\n\nIf you won't care about\ncitizens they will start\nloosing happiness once\nthis meter is filled.";
            // Anchors the tooltip at the penalty origin's position with a top-right origin.
            penaltyTooltipHandler.Show(content, TooltipOrigin.TopRight, penaltyTooltipOriginRT.position, true, 0f);
        }

        public void ShowDescriptionTooltip()
        {
            descTooltipHandler.Show(textsSO.happiness, TooltipOrigin.TopRight, descTooltipOriginRT.position, true, 0f);
        }

        #endregion
    }
}
