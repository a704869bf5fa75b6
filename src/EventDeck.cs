/*
 * Deals one event to each of the twelve months of a year of play. Shuffle fills a 12-slot array in
 * a fixed order: two of months 5 to 7 get Heatwave, two of months 0, 1 and 11 get Cold, one
 * remaining cloud-and-rain month gets Clouds and another gets Rain. The other six months come from
 * a shuffled pool of six events. On the first shuffle only, the starting month is kept out of the
 * weather draws and set to SunnyDay, and both Blackouts go outside the starting month and the
 * three after it, with the pool shrunk to match. GetEvent reads the deck, so Shuffle has to run
 * first.
 */
using RealSnowAndRain;
using System.Collections.Generic;

namespace Pelneno
{
    public class EventDeck
    {
        private int round;
        private int startingMonth;
        private EventType[] deck;

        public EventDeck(Month startingMonth)
        {
            this.startingMonth = (int) startingMonth;
            // round counts shuffles, and zero marks the first one, which gets the special rules.
            round = 0;
        }

        public void Shuffle()
        {
            deck = new EventType[12];
            AssignHeatwaves();
            AssignCold();
            AssignCloudsAndRain();

            // With six weather events placed, these six events cover the other six months exactly.
            var listOfRandomEvents = new List<EventType> {
                EventType.Blackout,
                EventType.Blackout,
                EventType.SunnyDay,
                EventType.Strike,
                EventType.Accident,
                EventType.Funding
            };
            listOfRandomEvents.Shuffle();
            if (round == 0) 
            {
                // In the first year, the starting month always opens on a sunny day.
                deck[startingMonth] = EventType.SunnyDay;
                AssignBlackoutsForFirstRound();
                // List.Remove drops one occurrence per call, so two calls take out both Blackouts.
                // That leaves three events for the three months still open: 12 minus 6 weather, 1
                // sunny and 2 blackout months.
                listOfRandomEvents.Remove(EventType.Blackout);
                listOfRandomEvents.Remove(EventType.Blackout);
                listOfRandomEvents.Remove(EventType.SunnyDay);
            }

            for (int i = 0; i < 12; i++)
            {
                // Open months are filled in calendar order from the already shuffled pool.
                if (deck[i] == EventType.None)
                {
                    deck[i] = listOfRandomEvents[0];
                    listOfRandomEvents.RemoveAt(0);
                }
            }
            round++;
        }

        private void AssignHeatwaves()
        {
            var heatwaveMonths = new List<int> { 5, 6, 7 };
            AssignSeasonMonths(heatwaveMonths, EventType.Heatwave);
        }

        private void AssignCold()
        {
            var coldMonths = new List<int> { 0, 1, 11 };
            AssignSeasonMonths(coldMonths, EventType.Cold);
        }

        private void AssignSeasonMonths(List<int> seasonMonths, EventType eventType)
        {
            seasonMonths.Shuffle();
            // On the first shuffle the starting month is the month left out, if it belongs to the
            // season; otherwise the first shuffled month is dropped. Either way two months remain
            // and both get the event, so cold months shuffled to 11, 0, 1 with starting month 0
            // leave 11 and 1.
            if (round == 0 && seasonMonths.Contains(startingMonth))
            {
                seasonMonths.Remove(startingMonth);
            }
            else
            {
                seasonMonths.RemoveAt(0);
            }
            deck[seasonMonths[0]] = eventType;
            deck[seasonMonths[1]] = eventType;
        }

        private void AssignCloudsAndRain()
        {
            var cloudsRainMonths = new List<int> { 0, 1, 2, 3, 4, 8, 9, 10, 11 };
            cloudsRainMonths.Shuffle();
            var coldMonths = new List<int> { 0, 1, 11 };
            // Winter months already holding Cold are removed, leaving seven candidates, or six
            // once the starting month is also removed.
            foreach (var item in coldMonths)
            {
                if (deck[item] == EventType.Cold)
                    cloudsRainMonths.Remove(item);
            }
            if (round == 0 && cloudsRainMonths.Contains(startingMonth))
            {
                cloudsRainMonths.Remove(startingMonth);
            }
            deck[cloudsRainMonths[0]] = EventType.Clouds;
            deck[cloudsRainMonths[1]] = EventType.Rain;
        }

        private void AssignBlackoutsForFirstRound()
        {
            var invalidMonths = new List<int> { startingMonth };
            // The starting month and the three after it are blocked, wrapping past December, so
            // start 10 blocks 10, 11, 0 and 1.
            for (int i = 1; i <= 3; i++)
            {
                int nextInvalidMonth = startingMonth + i;
                if (nextInvalidMonth >= 12)
                    nextInvalidMonth -= 12;
                invalidMonths.Add(nextInvalidMonth);
            }

            var validMonths = new List<int>();

            for (int i = 0; i < 12; i++)
            {
                // Only months still empty after the weather events and the sunny start can take a
                // blackout.
                if (deck[i] == EventType.None && !invalidMonths.Contains(i))
                    validMonths.Add(i);
            }

            validMonths.Shuffle();

            deck[validMonths[0]] = EventType.Blackout;
            deck[validMonths[1]] = EventType.Blackout;
        }

        public EventType GetEvent(Month month)
        {
            return GetEvent((int) month);
        }
        
        /// <summary>
        /// month is an index from 0 to 11 and is only valid after Shuffle.
        /// </summary>
        public EventType GetEvent(int month)
        {
            return deck[month]; 
        }
    }
}
