/*
 * One popup row showing a resource token and a number; the token starts with the type set in the
 * inspector and can be switched with SetToken, which ignores None.
 */
using TMPro;
using UnityEngine;

namespace Pelneno
{
    public class UI_PopupCollectedResource : MonoBehaviour
    {
        [Header("Component References")]
        [SerializeField] private UI_ResourceToken resourceToken;
        [SerializeField] private TMP_Text valueTMP;

        [Header("Setup")]
        [SerializeField] private ResourceType type;
        public ResourceType Type => type;

        private void Start()
        {
            SetToken(type);
        }

        public void SetToken(ResourceType type)
        {
            if (type == ResourceType.None) return;

            resourceToken.Set(type);
        }

        public void SetValue(int value)
        {
            // The int overload converts the number with ToString and then uses the string path.
            SetValue(value.ToString());
        }

        public void SetValue(string value)
        {
            valueTMP.SetText(value);
        }
    }
}
