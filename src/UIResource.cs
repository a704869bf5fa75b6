/*
 * Shows one inventory resource's name and count: Start writes the current amount, then subscribes
 * to that type's changes so OnValueChange rewrites the number with each new value.
 */
using TMPro;
using UnityEngine;

namespace Pelneno
{
    public class UIResource : MonoBehaviour
    {
        [SerializeField] private TMP_Text label;
        [SerializeField] private TMP_Text value;
        [SerializeField] private ResourceType type;

        void Start()
        {
            Initialize();
        }

        private void Initialize()
        {
            label.SetText(type.ToString());
            value.SetText(GameLoopManager.Instance.Inventory.Get(type).ToString());

            GameLoopManager.Instance.Inventory.ListenToResourceChanges(type, OnValueChange);
        }

        private void OnValueChange(int newValue)
        {
            value.SetText(newValue.ToString());
        }
    }
}
