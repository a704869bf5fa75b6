/*
 * Flag-style helpers for ResourceType that test for any set bit, exactly one bit, a shared bit or
 * a water-only mix, and that break a combined value into the enum members it overlaps. The
 * inventory manager and building UI pair HasSingleValue with SplitValues to turn a slot that
 * accepts several waters into concrete resources.
 */
using System;
using System.Collections.Generic;

namespace Pelneno
{
    public static class ResourceTypeExtensions
    {
        public static bool HasValue(this ResourceType resourceType)
        {
            return resourceType > 0;
        }

        public static bool HasSingleValue(this ResourceType resourceType)
        {
            // x & (x - 1) clears the lowest set bit, so the result is zero only for one bit:
            // 0b0110 & 0b0101 = 0b0100, so two flags give false.
            return resourceType != 0 && (resourceType & resourceType - 1) == 0;
        }

        public static bool Is(this ResourceType resourceType, ResourceType type)
        {
            return resourceType == type;
        }
        
        public static bool IsMultipleWater(this ResourceType resourceType)
        {   
            var water = ResourceType.PotableWater | ResourceType.NonPotableWater | ResourceType.IrrigationWater | ResourceType.FertigationWater;
            var invertedWater = ~water;
            
            // True only when at least one water bit is set and no other bit is, so PotableWater |
            // Energy gives false.
            return (resourceType & water) > 0 && (resourceType & invertedWater) == 0;
        }
        
        /// <summary>
        /// The argument is ignored; the result is always the four waters combined.
        /// </summary>
        public static ResourceType UpgradeToAllWaters(this ResourceType resourceType)
        {
            return ResourceType.PotableWater | ResourceType.NonPotableWater | ResourceType.IrrigationWater | ResourceType.FertigationWater;
        }

        public static bool Contains(this ResourceType resourceType, ResourceType type)
        {
            return (resourceType & type) > 0;
        }

        public static List<ResourceType> SplitValues(this ResourceType resourceType)
        {
            // HasValue needs a value above zero, so zero and negative values give an empty list.
            if (!HasValue(resourceType))
            {
                return new List<ResourceType>();
            }

            if (HasSingleValue(resourceType))
            {
                return new List<ResourceType> { resourceType };
            }

            var values = new List<ResourceType>();

            // Every defined member sharing a bit is added; a member whose value is 0 never is,
            // since Contains needs a shared bit.
            foreach (ResourceType value in Enum.GetValues(typeof(ResourceType)))
            {
                if (resourceType.Contains(value))
                {
                    values.Add(value);
                }
            }

            return values;
        }
    }
}
