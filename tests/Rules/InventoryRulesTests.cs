/*
 * Checks Inventory rules and the ResourceType flag helpers. AnyFarmWater joins the two farm waters
 * into one entry that either of them may satisfy, and the inventory tests load NewMain to work on
 * Game.Inventory.
 */
using System.Collections.Generic;
using NUnit.Framework;
using static Pelneno.ResourceType;

namespace Pelneno.Tests.Rules
{
    public class InventoryRulesTests : SceneTest
    {
        const ResourceType AnyFarmWater = IrrigationWater | FertigationWater;

        [Test]
        public void CanProvideInputNeedsAUnitPerEntryAndAMultiWaterEntryTakesAnyOfItsWaters()
        {
            Load("NewMain");
            var inventory = Game.Inventory;
            inventory.Add(Energy);
            inventory.Add(IrrigationWater);

            // Each entry needs its own unit: one Energy and one IrrigationWater cover Energy plus
            // a farm-water entry but not two of either. Adding FertigationWater covers two
            // farm-water entries, and none of these checks takes anything from stock.
            Assert.That(inventory.CanProvideInput(new List<ResourceType> { Energy, AnyFarmWater }), Is.True);
            Assert.That(inventory.CanProvideInput(new List<ResourceType> { Energy, Energy }), Is.False);
            Assert.That(inventory.CanProvideInput(new List<ResourceType> { AnyFarmWater, AnyFarmWater }), Is.False);
            inventory.Add(FertigationWater);
            Assert.That(inventory.CanProvideInput(new List<ResourceType> { AnyFarmWater, AnyFarmWater }), Is.True);
            Assert.That(inventory.Get(IrrigationWater) + inventory.Get(FertigationWater), Is.EqualTo(2));
        }

        [Test]
        public void AMultiWaterSlotTakesTheHighestWaterInStockBothWhenCheckedAndWhenFilled()
        {
            Load("NewMain");
            CollectAll();
            Game.Inventory.Add(IrrigationWater);
            Game.Inventory.Add(FertigationWater);

            // The multi-water entry claims FertigationWater first, so the explicit
            // FertigationWater entry finds none. Filling the Farm's first slot takes that same
            // water and leaves IrrigationWater in stock.
            Assert.That(Game.Inventory.CanProvideInput(new List<ResourceType> { AnyFarmWater, FertigationWater }), Is.False);
            Click("UI_Building(Farm)");

            Assert.That(BuildingNamed("Farm").InputBatch.ResourcesToFill[0].resourceUsed, Is.EqualTo(FertigationWater));
            Assert.That(Count(IrrigationWater), Is.EqualTo(1));
            Assert.That(Count(FertigationWater), Is.Zero);
        }

        [Test]
        public void SubstractTakesNothingWhenTheStockIsShort()
        {
            Load("NewMain");
            Game.Inventory.Add(Energy);

            // Taking 2 from a stock of 1 takes nothing, and a further single Substract at zero
            // leaves the stock at zero.
            Game.Inventory.Substract(Energy, 2);
            Assert.That(Game.Inventory.Get(Energy), Is.EqualTo(1));
            Game.Inventory.Substract(Energy);
            Game.Inventory.Substract(Energy);
            Assert.That(Game.Inventory.Get(Energy), Is.Zero);
        }

        [Test]
        public void OnChangeIsHeardOnlyDuringARound()
        {
            Load("NewMain");
            CollectAll();
            Click("UI_Building(PurificationCenter)");
            var heard = 0;
            Game.Inventory.OnChange.AddListener(() => heard++);

            Game.Inventory.Add(Food);
            Assert.That(heard, Is.EqualTo(1));

            // Once the round is ending, Add still updates the count but OnChange no longer fires.
            Tap("EndRound");
            Assert.That(Game.GameState, Is.EqualTo(GameState.EndingRound));
            Game.Inventory.Add(Food);
            Assert.That(heard, Is.EqualTo(1));
            Assert.That(Game.Inventory.Get(Food), Is.EqualTo(2));
        }

        [TestCase(Energy, true)]
        [TestCase(None, false)]
        [TestCase(Energy | Food, false)]
        public void HasSingleValueIsTrueForExactlyOneFlag(ResourceType type, bool single)
        {
            Assert.That(type.HasSingleValue(), Is.EqualTo(single));
        }

        [Test]
        public void SplitValuesListsEachFlag()
        {
            // For AnyFarmWater, IrrigationWater comes before FertigationWater, and None splits
            // into nothing.
            Assert.That(AnyFarmWater.SplitValues(), Is.EqualTo(new[] { IrrigationWater, FertigationWater }));
            Assert.That(Energy.SplitValues(), Is.EqualTo(new[] { Energy }));
            Assert.That(None.SplitValues(), Is.Empty);
        }

        /// <summary>
        /// A single water flag counts as well, while any non-water flag makes the result false.
        /// </summary>
        [TestCase(PotableWater | NonPotableWater, true)]
        [TestCase(FertigationWater, true)]
        [TestCase(PotableWater | Energy, false)]
        [TestCase(Food, false)]
        public void IsMultipleWaterWhenOnlyWaterFlagsAreSet(ResourceType type, bool water)
        {
            Assert.That(type.IsMultipleWater(), Is.EqualTo(water));
        }
    }
}
