/*
 * Keeps one integer counter per resource type, each raising an event when written. Adds, sets,
 * reads and listener registration are routed by type after a HasSingleValue check. Substract and
 * Reset go through Add and Set, so they notify listeners too.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace Pelneno
{
    public class ResourceInventoryReference
    {
        int value = 0;

        public UnityEvent<int> onValueChanged = new UnityEvent<int>();

        public ResourceInventoryReference(int initialValue)
        {
            this.value = initialValue;
        }

        public int Get()
        {
            return value;
        }

        public void Set(int newValue)
        {
            value = newValue;
            // Listeners are notified even when the value is unchanged.
            onValueChanged?.Invoke(value);
        }

        public int Add(int addedValue)
        {
            // Returns the new total; a negative argument lowers it.
            value += addedValue;
            onValueChanged?.Invoke(value);

            return value;
        }
    }
    public class ResourcesInventory
    {
        Dictionary<ResourceType, ResourceInventoryReference> inventory;

        public ResourcesInventory()
        {
            CreateInventory(new ResourcesInventoryState());
        }

        public ResourcesInventory(ResourcesInventoryState startingInventory)
        {
            CreateInventory(startingInventory);
        }

        void CreateInventory(ResourcesInventoryState startingInventory)
        {
            // Eight types get counters, each seeded from the matching field of the starting state.
            inventory = new Dictionary<ResourceType, ResourceInventoryReference>();

            inventory.Add(ResourceType.Happiness, new ResourceInventoryReference(startingInventory.Happiness));
            inventory.Add(ResourceType.Citizens, new ResourceInventoryReference(startingInventory.Citizens));
            inventory.Add(ResourceType.Energy, new ResourceInventoryReference(startingInventory.Energy));
            inventory.Add(ResourceType.Food, new ResourceInventoryReference(startingInventory.Food));
            inventory.Add(ResourceType.PotableWater, new ResourceInventoryReference(startingInventory.PotableWater));
            inventory.Add(ResourceType.NonPotableWater, new ResourceInventoryReference(startingInventory.NonPotableWater));
            inventory.Add(ResourceType.IrrigationWater, new ResourceInventoryReference(startingInventory.IrrigationWater));
            inventory.Add(ResourceType.FertigationWater, new ResourceInventoryReference(startingInventory.FertigationWater));
        }

        public void Add(ResourceType type, int value = 1)
        {
            // Types that fail HasSingleValue are logged and ignored, leaving all counters
            // unchanged.
            if (!type.HasSingleValue())
            {
                Debug.LogError($"ResourcesInventoryManager Add: No Single Value {type}");
                return;
            }
            
            inventory[type].Add(value);
        }

        public void Substract(ResourceType type, int value = 1)
        {
            // Example: Substract(Energy, 2) becomes Add(Energy, -2); nothing keeps the total from
            // going below zero.
            Add(type, -value);
        }

        public void Set(ResourceType type, int value)
        {
            if (!type.HasSingleValue())
            {
                Debug.LogError($"ResourcesInventoryManager Add: No Single Value {type}");
                return;
            }
            
            inventory[type].Set(value);
        }

        public int Get(ResourceType type)
        {
            if (!type.HasSingleValue())
            {
                Debug.LogError($"ResourcesInventoryManager Get: No Single Value {type}");
                // Rejected types read as 0, the same as an empty counter.
                return 0;
            }

            return inventory[type].Get();
        }

        public void Reset()
        {
            foreach (var item in inventory)
            {
                // Each counter fires its event on reset.
                item.Value.Set(0);
            }
        }

        public ResourcesInventory GetCopy()
        {
            // The copy starts from a default state and gets each value through Set. It has its own
            // counters, so listeners on this inventory don't carry over.
            var copy = new ResourcesInventory();

            foreach (var item in inventory)
            {
                copy.Set(item.Key, item.Value.Get());
            }

            return copy;
        }

        public void ListenToResourceChanges(ResourceType type, UnityAction<int> onChangeCallback)
        {
            if (!type.HasSingleValue())
            {
                Debug.LogError($"ResourcesInventory ListenToChanges: No Single Value {type}");
                return;
            }

            // The callback receives the new total after every Add or Set on that counter.
            inventory[type].onValueChanged.AddListener(onChangeCallback);
        }
    }
}
