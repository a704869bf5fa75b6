/*
 * Checks Calendar and EventDeck rules without a scene: the year rollover and the makeup of the
 * shuffled event deck. Each deck case repeats the shuffle 40 times so the random order is
 * exercised.
 */
using System.Linq;
using NUnit.Framework;
using Month = Pelneno.Month;

namespace Pelneno.Tests.Rules
{
    public class CalendarAndEventDeckTests
    {
        [Test]
        public void DecemberBecomesJanuaryOfTheNextYear()
        {
            var calendar = new Calendar(Month.December, 2030);

            Assert.That(calendar.AdvanceCalendar(), Is.EqualTo(Month.January));
            Assert.That(calendar.CurrentYear, Is.EqualTo(2031));
        }

        [Test]
        public void FirstYearKeepsTheSeasonsAndSparesTheOpeningMonths([Range(0, 11)] int start)
        {
            // For every start month, each first-year shuffle must keep that month sunny and put
            // Heatwave in two of months 5–7 and Cold in two of 11, 0 and 1. No Blackout may fall
            // in the start month or the three after it, wrapping past 11, so start 10 checks 10,
            // 11, 0 and 1.
            for (int shuffle = 0; shuffle < 40; shuffle++)
            {
                var deck = new EventDeck((Month)start);
                deck.Shuffle();
                var events = Enumerable.Range(0, 12).Select(deck.GetEvent).ToList();

                Assert.That(events[start], Is.EqualTo(EventType.SunnyDay));
                Assert.That(new[] { 5, 6, 7 }.Count(m => events[m] == EventType.Heatwave), Is.EqualTo(2));
                Assert.That(new[] { 11, 0, 1 }.Count(m => events[m] == EventType.Cold), Is.EqualTo(2));
                Assert.That(events.Count(e => e == EventType.Heatwave || e == EventType.Cold), Is.EqualTo(4));
                Assert.That(Enumerable.Range(start, 4).Select(m => events[m % 12]), Has.None.EqualTo(EventType.Blackout));
                Assert.That(events.Count(e => e == EventType.Blackout), Is.EqualTo(2));
                Assert.That(events, Has.None.EqualTo(EventType.None));
            }
        }

        [Test]
        public void LaterYearsFillTheSixFreeMonthsWithTheSixRandomCards()
        {
            for (int shuffle = 0; shuffle < 40; shuffle++)
            {
                var deck = new EventDeck(Month.March);
                deck.Shuffle();
                // Shuffling twice reaches a later year, whose twelve cards are sorted before the
                // check so only their counts matter, not their order.
                deck.Shuffle();
                var events = Enumerable.Range(0, 12).Select(deck.GetEvent).OrderBy(e => e).ToList();

                Assert.That(events, Is.EqualTo(new[]
                {
                    EventType.Clouds, EventType.Rain, EventType.Heatwave, EventType.Heatwave, EventType.SunnyDay,
                    EventType.Strike, EventType.Accident, EventType.Blackout, EventType.Blackout, EventType.Funding,
                    EventType.Cold, EventType.Cold
                }));
            }
        }
    }
}
