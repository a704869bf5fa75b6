/*
 * Asset listing, per event type, the sprite and description shown for that event. Get returns the
 * first entry whose type matches and throws when no entry exists or its sprite is unassigned; the
 * description is returned as stored, unchecked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;

namespace Pelneno
{
    [CreateAssetMenu(fileName = "EventIconsSpritesSO", menuName = "ScriptableObjects/UI/EventIconsSpritesSO")]
    public class UI_EventsIconsSO : ScriptableObject
    {
        /// <summary>
        /// The attribute lets assets saved under the field name eventIconsSprites still load into
        /// this list.
        /// </summary>
        [FormerlySerializedAs("eventIconsSprites")][SerializeField] private List<UI_EventInfo> eventInfos;

        public (Sprite, string) Get(EventType type)
        {
            UI_EventInfo info = eventInfos.FirstOrDefault(es => es.type == type);

            if (info == null)
            {
                throw new Exception(string.Format("Missing event icon sprite type or invalid type for type {0}", type));
            }
            else if (info.sprite == null)
            {
                throw new Exception(string.Format("Missing event icon sprite for type {0}", type));
            }
            return (info.sprite, info.description);
        }

        [Serializable]
        class UI_EventInfo
        {
            public EventType type;
            public Sprite sprite;
            public string description;
        }
    }
}
