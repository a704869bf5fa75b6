// Stand-in for the Real Snow and Rain asset (RealSnowAndRain): the rain and snow processes keep
// their intensity and whether they play. No particles are drawn.
using UnityEngine;

namespace RealSnowAndRain
{
    public abstract class ParticleCollisionProcess : MonoBehaviour
    {
        public bool IsPlaying { get; private set; }

        public void Play() => IsPlaying = true;

        public void Stop() => IsPlaying = false;
    }

    public class RainParticleCollisionProcess : ParticleCollisionProcess
    {
        public enum intensity
        {
            Moderate
        }

        public intensity Intensity { get; set; }
    }

    public class SnowParticleCollisionProcess : ParticleCollisionProcess
    {
        public enum intensity
        {
            Moderate
        }

        public intensity Intensity { get; set; }
    }
}
