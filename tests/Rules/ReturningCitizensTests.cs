using System;
using System.Collections.Generic;
using NUnit.Framework;

namespace Pelneno.Tests.Rules
{
    public class ReturningCitizensTests : SceneTest
    {
        /// <summary>
        /// With no citizen at work, each round hands out last month's Strike (+1) and this month's
        /// Funding (+1), and takes back last month's Funding and this month's Strike from stock.
        /// </summary>
        [Test]
        public void StrikeAndFundingMoveCitizensAndALossComesOutOfStock()
        {
            Load("NewMain");
            var citizensCenter = BuildingNamed("CitizensCenter");
            var previous = Game.CurrentEvent;
            var events = new List<EventType>();

            for (int round = 0; round < 11; round++)
            {
                CollectAll();
                var stock = Game.Inventory.Get(ResourceType.Citizens);
                EndRound();

                var current = Game.CurrentEvent;
                events.Add(current);
                var bonus = (previous == EventType.Strike ? 1 : previous == EventType.Funding ? -1 : 0)
                    + (current == EventType.Strike ? -1 : current == EventType.Funding ? 1 : 0);
                Assert.That(citizensCenter.HasConvertedResources ? citizensCenter.ConvertedResources.Count : 0, Is.EqualTo(Math.Max(bonus, 0)), $"{previous} then {current}");
                Assert.That(Game.Inventory.Get(ResourceType.Citizens), Is.EqualTo(stock + Math.Min(bonus, 0)), $"{previous} then {current}");
                previous = current;
            }

            Assert.That(events, Does.Contain(EventType.Strike).And.Contain(EventType.Funding));
        }
    }
}
