/*
 * Serializable recipe tying an event type to lists of input and output resources.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Pelneno
{
    [Serializable]
    public class ConversionFormula
    {
        public EventType eventType;
        public List<ResourceType> input;
        public List<ResourceType> output;
    }
}
