/*
 * Asset that maps a resource type and a display state to the sprite used for building input and
 * output slots. Input slots use one InputSlotIcon per type holding four state sprites, while
 * outputs use three loose sprites per type, picked by the private overload. Both public lookups
 * return null for ResourceType.None and for types they have no mapping for, so callers must handle
 * a missing sprite. Combined types, those without a single value, share one icon set on each side.
 */
using System;
using UnityEngine;

namespace Pelneno
{
    [CreateAssetMenu(fileName = "BuildingSlotsIconsSO", menuName = "ScriptableObjects/UI/BuildingSlotsIconsSO")]
    public class UI_BuildingSlotsIconsSO : ScriptableObject
    {
        [Header("Input Slots")]
        [SerializeField] InputSlotIcon potableWater;
        [SerializeField] InputSlotIcon nonPotableWater;
        [SerializeField] InputSlotIcon irrigationWater;
        [SerializeField] InputSlotIcon fertigationWater;
        [SerializeField] InputSlotIcon multipleWater;
        [SerializeField] InputSlotIcon energy;
        [SerializeField] InputSlotIcon citizen;
        [SerializeField] InputSlotIcon food;

        [Header("Output Slots")]
        [SerializeField] Sprite bPotableWater;
        [SerializeField] Sprite bPotableWaterUnavailable;
        [SerializeField] Sprite bPotableWaterUnavailableFlash;
        [SerializeField] Sprite bIrrigationWater;
        [SerializeField] Sprite bIrrigationWaterUnavailable;
        [SerializeField] Sprite bIrrigationWaterUnavailableFlash;
        [SerializeField] Sprite bFertigationWater;
        [SerializeField] Sprite bFertigationWaterUnavailable;
        [SerializeField] Sprite bFertigationWaterUnavailableFlash;
        /// <summary>
        /// Returned for every combined output type, whatever values are combined.
        /// </summary>
        [SerializeField] Sprite bEnergyAndFertigationWater;
        [SerializeField] Sprite bEnergyAndFertigationWaterUnavailable;
        [SerializeField] Sprite bEnergyAndFertigationWaterUnavailableFlash;
        [SerializeField] Sprite bEnergy;
        [SerializeField] Sprite bEnergyUnavailable;
        [SerializeField] Sprite bEnergyUnavailableFlash;
        [SerializeField] Sprite bHappiness;
        [SerializeField] Sprite bHappinessUnavailable;
        [SerializeField] Sprite bHappinessUnavailableFlash;
        [SerializeField] Sprite bFood;
        [SerializeField] Sprite bFoodUnavailable;
        [SerializeField] Sprite bFoodUnavailableFlash;

        public Sprite GetInputIconSprite(ResourceType type, InputIconState state)
        {
            // None is rejected before the lookup; GetInputSlotIcon has no case for it.
            if (type == ResourceType.None)
            {
                return null;
            }

            InputSlotIcon icon = GetInputSlotIcon(type);

            // Null only for single types with no case in GetInputSlotIcon, such as Happiness.
            if (icon == null)
            {
                return null;
            }

            return icon.Get(state);
        }

        /// <summary>
        /// Each output type has three sprites (available, unavailable, flashing), and the state
        /// picks one through the private overload.
        /// </summary>
        public Sprite GetOutputIconSprite(ResourceType type, OutputIconState state)
        {
            if (type == ResourceType.None)
            {
                return null;
            }

            // Combined types skip the switch and always get the combined sprite trio.
            if (!type.HasSingleValue())
            {
                return GetOutputIconSprite(
                    bEnergyAndFertigationWater,
                    bEnergyAndFertigationWaterUnavailable,
                    bEnergyAndFertigationWaterUnavailableFlash,
                    state);
            }

            switch (type)
            {
                case ResourceType.PotableWater:
                    return GetOutputIconSprite(bPotableWater, bPotableWaterUnavailable, bPotableWaterUnavailableFlash, state);
                case ResourceType.IrrigationWater:
                    return GetOutputIconSprite(bIrrigationWater, bIrrigationWaterUnavailable, bIrrigationWaterUnavailableFlash, state);
                case ResourceType.FertigationWater:
                    return GetOutputIconSprite(bFertigationWater, bFertigationWaterUnavailable, bFertigationWaterUnavailableFlash, state);
                case ResourceType.Energy:
                    return GetOutputIconSprite(bEnergy, bEnergyUnavailable, bEnergyUnavailableFlash, state);
                case ResourceType.Food:
                    return GetOutputIconSprite(bFood, bFoodUnavailable, bFoodUnavailableFlash, state);
                case ResourceType.Happiness:
                    return GetOutputIconSprite(bHappiness, bHappinessUnavailable, bHappinessUnavailableFlash, state);
                // NonPotableWater and Citizens have input icons but no output sprites, so they
                // land here and return null.
                default:
                    return null;
            }
        }

        private InputSlotIcon GetInputSlotIcon(ResourceType type)
        {
            // Any combined type maps to the one multipleWater set, whatever values it holds.
            if (!type.HasSingleValue())
            {
                return multipleWater;
            }

            switch (type)
            {
                case ResourceType.PotableWater:
                    return potableWater;
                case ResourceType.NonPotableWater:
                    return nonPotableWater;
                case ResourceType.IrrigationWater:
                    return irrigationWater;
                case ResourceType.FertigationWater:
                    return fertigationWater;
                case ResourceType.Energy:
                    return energy;
                case ResourceType.Food:
                    return food;
                case ResourceType.Citizens:
                    return citizen;
                // Happiness has output sprites but no input set, so it falls here.
                default:
                    return null;
            }
        }

        private Sprite GetOutputIconSprite(Sprite available, Sprite unavailable, Sprite flashing, OutputIconState state)
        {
            // Unknown states fall through to the available sprite, unlike InputSlotIcon.Get, whose
            // fallback is the flashing sprite.
            switch (state)
            {
                case OutputIconState.Unavailable:
                    return unavailable;
                case OutputIconState.Flashing:
                    return flashing;
                case OutputIconState.Available:
                default:
                    return available;
            }
        }

        /// <summary>
        /// Four state sprites for one input type; Unity serializes the public fields so they can be
        /// filled in the inspector.
        /// </summary>
        [Serializable]
        class InputSlotIcon
        {
            [SerializeField] public Sprite available;
            [SerializeField] public Sprite highlighted;
            [SerializeField] public Sprite unavailable;
            [SerializeField] public Sprite flashing;

            public Sprite Get(InputIconState state)
            {
                switch (state)
                {
                    case InputIconState.Available:
                        return available;
                    case InputIconState.Highlighted:
                        return highlighted;
                    case InputIconState.Unavailable:
                        return unavailable;
                    case InputIconState.Flashing:
                    // Flashing and any unlisted state both return the flashing sprite.
                    default:
                        return flashing;
                }
            }
        }
    }
}
