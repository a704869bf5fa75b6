/*
 * Shared enums for the game: round-flow states, calendar months, event kinds, building kinds,
 * resource kinds and the states of resource icons. Only ResourceType is a flags enum, so its
 * values can be combined.
 */
using System;
using UnityEngine;

namespace Pelneno
{
    /// <summary>
    /// The members are listed in round order: set up, start a round, play it, end it, then finish
    /// the game.
    /// </summary>
    public enum GameState { 
        Initializing, 
        StartingRound,
        Round, 
        EndingRound,
        EndGame
    }

    public enum Month
    {
        January, February, March, April, May, June, July, August, September, October, November, December
    }

    public enum EventType
    {
        None, Clouds, Rain, Heatwave, SunnyDay, Strike, Accident, Blackout, Funding, Cold
    }

    public enum BuildingType
    {
        City, DesalinationPlant, PurificationCenter, WasteWaterTreatmentPlant, Farm, Fake
    }

    /// <summary>
    /// Each resource is its own bit, so a set of resources fits in one value; e.g. Energy | Food is
    /// 4 + 8 = 12, and None (0) means no resource.
    /// </summary>
    [Flags]
    public enum ResourceType
    {
        None = 0,
        Happiness = 1 << 0,
        Citizens = 1 << 1,
        Energy = 1 << 2,
        Food = 1 << 3,
        PotableWater = 1 << 4,
        NonPotableWater = 1 << 5,
        IrrigationWater = 1 << 6,
        FertigationWater = 1 << 7
    }

    public enum OutputIconState
    {
        Available,
        Unavailable,
        Flashing
    }

    public enum InputIconState
    {
        Available,
        Highlighted,
        Unavailable,
        Flashing
    }

    public enum BuildingResourceAnimationType
    {
        ToInventory, FromInventory, ToConversion
    }
}
