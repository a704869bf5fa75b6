/*
 * Editor-created asset of game tuning values: the happiness goal and penalty rounds, the starting
 * month, year and resources, per-round energy, blackout and water amounts, and timing and scale
 * numbers for slot animations, holding, UI scale and water pipe flow.
 */
using UnityEngine;

namespace Pelneno
{
    [CreateAssetMenu(fileName="Config", menuName = "ScriptableObjects/ConfigSO")]
    public class ConfigSO : ScriptableObject
    {
        public int happinessGoal;
        public int happinessPenaltyRounds;
        public Month startingMonth;
        public int startingYear;
        public ResourcesInventoryState startingResources;
        public int energyGivenAtStartOfRound;
        public int blackoutEnergyPenalty;
        public int waterGivenAtStartOfRound;
        public int rainWaterGivenAtStartOfRound;
        public float unavailableFlashingStepDuration;
        public float inputSlotsConversionAnimationDuration;
        public float inputSlotsInventoryAnimationDurationMin;
        public float inputSlotsInventoryAnimationDurationMax;
        public float holdThreshold;
        public float uiScaleMobile;
        public float uiScaleDesktop;
        public float waterPipesFlowSpeed;
    }
}
