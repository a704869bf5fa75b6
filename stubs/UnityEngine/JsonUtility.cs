// Stand-in for the Unity engine: JsonUtility.FromJsonOverwrite, which fills the serialized fields
// of an object, nested [Serializable] classes, lists and arrays. An enum takes a name (flags as
// "A, B") or a number; a string for a Sprite or AudioClip field makes a blank placeholder of that
// name, as the asset data has no art or sound.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using UnityEngine.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            using (var document = JsonDocument.Parse(json))
            {
                Fill(objectToOverwrite, document.RootElement);
            }
        }

        static void Fill(object target, JsonElement json)
        {
            var fields = EngineLoop.SerializedFields(target.GetType()).ToList();

            foreach (var property in json.EnumerateObject())
            {
                var field = fields.FirstOrDefault(f => f.Name == property.Name)
                    ?? fields.FirstOrDefault(f => f.GetCustomAttributes<FormerlySerializedAsAttribute>().Any(a => a.oldName == property.Name));

                if (field != null)
                {
                    field.SetValue(target, Read(field.FieldType, property.Value, field.GetValue(target)));
                }
            }
        }

        static object Read(Type type, JsonElement json, object existing)
        {
            if (json.ValueKind == JsonValueKind.Null)
            {
                return null;
            }
            if (type == typeof(string))
            {
                return json.GetString();
            }
            if (type.IsEnum)
            {
                // Unity's JsonUtility keeps enums as their underlying numbers, but this stub also
                // accepts a member name.
                return json.ValueKind == JsonValueKind.Number ? Enum.ToObject(type, json.GetInt32()) : Enum.Parse(type, json.GetString());
            }
            if (type.IsPrimitive)
            {
                return type == typeof(bool) ? json.GetBoolean() : Convert.ChangeType(json.GetDouble(), type);
            }
            if (typeof(Object).IsAssignableFrom(type))
            {
                // Each string makes a new object, so two fields naming one asset get two separate
                // instances, where Unity would refer to the same asset.
                var placeholder = (Object)Activator.CreateInstance(type, true);
                placeholder.name = json.GetString();
                return placeholder;
            }
            if (type.IsArray)
            {
                var items = json.EnumerateArray().Select(e => Read(type.GetElementType(), e, null)).ToList();
                var array = Array.CreateInstance(type.GetElementType(), items.Count);
                for (int i = 0; i < items.Count; i++)
                {
                    array.SetValue(items[i], i);
                }
                return array;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (var item in json.EnumerateArray())
                {
                    list.Add(Read(type.GetGenericArguments()[0], item, null));
                }
                return list;
            }

            var value = existing ?? Activator.CreateInstance(type, true);
            Fill(value, json);
            return value;
        }
    }
}
