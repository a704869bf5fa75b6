/*
 * Serializable starting amounts with one int field per resource, used to build the initial
 * inventory.
 */
using System;

namespace Pelneno
{
    [Serializable]
    public class ResourcesInventoryState
    {
        public int Happiness;
        public int Citizens;
        public int Energy;
        public int Food;
        public int PotableWater;
        public int NonPotableWater;
        public int IrrigationWater;
        public int FertigationWater;
    }
}
