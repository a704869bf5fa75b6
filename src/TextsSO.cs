/*
 * ScriptableObject asset, created from the Unity Create menu, holding a description string for
 * each resource; TextArea shows each as a 3 to 6 line box in the Inspector.
 */
using UnityEngine;

namespace Pelneno
{
    [CreateAssetMenu(fileName = "TextsSO", menuName = "ScriptableObjects/TextsSO")]
    public class TextsSO : ScriptableObject
    {
        [Header("Resources Description")]
        [TextArea(3, 6)] public string potableWater;
        [TextArea(3, 6)] public string nonPotableWater;
        [TextArea(3, 6)] public string irrigationWater;
        [TextArea(3, 6)] public string fertigationWater;
        [TextArea(3, 6)] public string happiness;
        [TextArea(3, 6)] public string citizens;
        [TextArea(3, 6)] public string energy;
        [TextArea(3, 6)] public string food;
    }
}
