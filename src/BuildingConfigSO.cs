/*
 * Editor-created asset holding a building's display text, its type, the conversion formulas that
 * Building validates and chooses from, and a slot count that defaults to one.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Pelneno
{
    [CreateAssetMenu(fileName = "BuildingConfig", menuName = "ScriptableObjects/BuildingConfigSO")]
    public class BuildingConfigSO : ScriptableObject
    {
        public string title;
        [TextArea]
        public string description;
        public BuildingType type;
        public List<ConversionFormula> conversionFormulas;
        public int numberOfSlots = 1;
    }
}
