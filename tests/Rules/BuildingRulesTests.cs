/*
 * Checks the building rules directly on Building and BuildingInputBatch. These cover config
 * validation at Initialize, how AssignResource matches resources to slots, and what consuming or
 * returning a batch does. Formula builds a ConversionFormula from an event type and flag lists,
 * and the tests that touch Game state load NewMain first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NUnit.Framework;
using UnityEngine;
using static Pelneno.ResourceType;

namespace Pelneno.Tests.Rules
{
    public class BuildingRulesTests : SceneTest
    {
        static ConversionFormula Formula(EventType eventType, ResourceType[] input, params ResourceType[] output)
        {
            return new ConversionFormula { eventType = eventType, input = input.ToList(), output = output.ToList() };
        }

        static IEnumerable<TestCaseData> BrokenConfigs()
        {
            // Each case is cast to object so NUnit takes the array as one argument instead of
            // spreading it over the parameters. A config breaks without an EventType.None formula,
            // with a None input, or with a two-flag output.
            yield return new TestCaseData((object)new[] { Formula(EventType.Heatwave, new[] { Energy }, Food) }).SetName("ConfigWithoutDefaultFormulaThrows");
            yield return new TestCaseData((object)new[] { Formula(EventType.None, new[] { Energy, None }, Food) }).SetName("ConfigWithNoneInputThrows");
            yield return new TestCaseData((object)new[] { Formula(EventType.None, new[] { Energy }, Food | Energy) }).SetName("ConfigWithMultiTypeOutputThrows");
        }

        [TestCaseSource(nameof(BrokenConfigs))]
        public void InitializeRefusesABrokenConfig(ConversionFormula[] formulas)
        {
            var config = ScriptableObject.CreateInstance<BuildingConfigSO>();
            config.conversionFormulas = formulas.ToList();
            var building = new GameObject("Broken").AddComponent<Building>();
            building.config = config;

            // Assert.Throws matches the exact type, so Initialize must throw System.Exception
            // itself, not a subclass.
            Assert.Throws<Exception>(building.Initialize);
        }

        [Test]
        public void AssignFillsTheSlotThatTakesASingleResourceUntilTheBatchIsFull()
        {
            // The first slot accepts either farm water. Food fits no slot, and a two-flag value
            // such as Energy | Citizens is refused outright.
            var batch = new BuildingInputBatch(Formula(EventType.None, new[] { IrrigationWater | FertigationWater, Energy, Citizens }, Food));

            Assert.That(batch.AssignResource(FertigationWater), Is.True);
            Assert.That(batch.AssignResource(Food), Is.False);
            Assert.That(batch.AssignResource(Energy | Citizens), Is.False);
            Assert.That(batch.EmptyResources, Is.EqualTo(new[] { Energy, Citizens }));
            Assert.That(batch.AssignResource(Energy) && batch.AssignResource(Citizens), Is.True);

            Assert.That(batch.IsFull, Is.True);
            // Each slot records the resource it actually took, so the multi-water slot reports
            // FertigationWater.
            Assert.That(batch.ResourcesToFill.Select(r => r.resourceUsed), Is.EqualTo(new[] { FertigationWater, Energy, Citizens }));
            Assert.That(batch.AssignResource(Energy), Is.False);
        }

        [Test]
        public void ConsumingOnlyAFullBatchEmptiesItAndCountsTheCitizensWhoReturn()
        {
            Load("NewMain");
            var batch = new BuildingInputBatch(Formula(EventType.None, new[] { Citizens, Energy, Citizens }, Food));
            batch.AssignResource(Energy);

            // A partial batch is not consumed and keeps its Energy. Only a full batch is consumed,
            // and doing so counts its two citizens as returned and empties every slot.
            Assert.That(batch.ConsumeResources(), Is.False);
            Assert.That(batch.ResourcesToFill[1].IsFilled, Is.True);

            batch.ResourcesToFill[0].Fill(Citizens, true);
            batch.ResourcesToFill[2].Fill(Citizens, true);
            var returning = Game.CitizensReturned;
            Assert.That(batch.ConsumeResources(), Is.True);
            Assert.That(Game.CitizensReturned - returning, Is.EqualTo(2));
            Assert.That(batch.ResourcesToFill, Has.None.Matches<BuildingInputResource>(r => r.IsFilled));
        }

        [Test]
        public void ReturningPutsEachFilledUnitBackIntoTheInventory()
        {
            Load("NewMain");
            var batch = new BuildingInputBatch(Formula(EventType.None, new[] { NonPotableWater, Energy, Citizens }, PotableWater));
            batch.AssignResource(Energy);
            batch.AssignResource(Citizens);

            // Only filled slots give units back: Energy and Citizens return one each, and the
            // never-filled NonPotableWater returns nothing.
            batch.ReturnResources();

            Assert.That(new[] { Game.Inventory.Get(NonPotableWater), Game.Inventory.Get(Energy), Game.Inventory.Get(Citizens) }, Is.EqualTo(new[] { 0, 1, 1 }));
            Assert.That(batch.EmptyResources.Count, Is.EqualTo(3));
        }
    }
}
