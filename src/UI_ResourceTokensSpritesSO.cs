/*
 * Asset mapping single resource types to token sprites. Get throws instead of returning null, so a
 * bad asset setup shows up as an exception at the call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Pelneno
{
    [CreateAssetMenu(fileName = "ResourceTokensSpritesSO", menuName = "ScriptableObjects/UI/ResourceTokensSpritesSO")]
    public class UI_ResourceTokensSpritesSO : ScriptableObject
    {
        [SerializeField] private List<UI_ResourceTokenSprite> tokensSprites;

        public Sprite Get(ResourceType type)
        {
            // Every type without a single value is rejected here, before the list is searched.
            if (!type.HasSingleValue())
            {
                throw new Exception(string.Format(
                    "ResourcesTokenSprite Get should only be called with a single resource type or many Waters. " +
                    "Called for: {0}",
                    type));
            }

            // With duplicate entries for a type, the first in the list wins.
            UI_ResourceTokenSprite tokenSprite = tokensSprites.FirstOrDefault(ts => ts.type == type);

            if (tokenSprite == null)
            {
                throw new Exception(string.Format("Missing token sprite type or invalid type for type {0}", type));
            }

            // An entry can exist with its sprite left unassigned in the inspector, hence the
            // separate check.
            if (tokenSprite.sprite == null)
            {
                throw new Exception(string.Format("Missing token sprite for type {0}", type));
            }

            return tokenSprite.sprite;
        }

        [Serializable]
        class UI_ResourceTokenSprite
        {
            public ResourceType type;
            public Sprite sprite;
        }
    }
}
