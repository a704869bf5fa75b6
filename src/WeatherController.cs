/*
 * Starts and stops rain and snow particle effects, and switches a ground material between two
 * texture UV sets to show snow cover. Each effect has a flag that is set when a delayed start
 * begins and cleared on stop, so overlapping start calls make one run. The ground changes 1.2
 * seconds after snow starts or stops.
 */
using UnityEngine;
using Cysharp.Threading.Tasks;
using RealSnowAndRain;

namespace Pelneno
{
    public class WeatherController : MonoBehaviour
    {
        [SerializeField] private RainParticleCollisionProcess rainParticleController;
        [SerializeField] private SnowParticleCollisionProcess snowParticleController;
        [SerializeField] private Material groundMaterial;

        private bool isRaining;
        private bool isSnowing;

        private void Awake()
        {
            // The ground material is an asset reference, so it is reset here and on quit to keep
            // the snowy setting from carrying into the next run.
            groundMaterial.SetFloat("_FirstTexUVSet", 0);
        }

        /// <summary>
        /// Delay is in milliseconds. The flag is set before the wait, so repeat calls during it are
        /// ignored, and a StopRain during it keeps the rain from starting.
        /// </summary>
        public async void StartRain(int delay, RainParticleCollisionProcess.intensity intensity = RainParticleCollisionProcess.intensity.Moderate)
        {
            if (isRaining) return;
            isRaining = true;
            await UniTask.Delay(delay);
            if (!isRaining) return;

            rainParticleController.Intensity = intensity;
            rainParticleController.Play();
        }

        public void StopRain()
        {
            isRaining = false;
            rainParticleController.Stop();
        }

        public async void StartSnow(int delay, SnowParticleCollisionProcess.intensity intensity = SnowParticleCollisionProcess.intensity.Moderate)
        {
            if (isSnowing) return;
            isSnowing = true;
            await UniTask.Delay(delay);
            if (!isSnowing) return;

            snowParticleController.Intensity = intensity;
            snowParticleController.Play();
            // The 1200 ms wait lets snow fall before the ground switches to the snowy UV set;
            // StopSnow waits the same time before switching back.
            await UniTask.Delay(1200);
            groundMaterial.SetFloat("_FirstTexUVSet", 1);
        }

        public async void StopSnow()
        {
            isSnowing = false;
            snowParticleController.Stop();
            await UniTask.Delay(1200);
            groundMaterial.SetFloat("_FirstTexUVSet", 0);
        }

        /// <summary>
        /// Rain is checked first, so snow is only looked at when it is not raining. An effect that
        /// matches the next event keeps running; e.g. rain followed by another Rain event.
        /// </summary>
        public void StopRunningWeatherEffects(EventType nextEvent)
        {
            if (isRaining)
            {
                if (nextEvent == EventType.Rain)
                    return;

                StopRain();
            }
            else if (isSnowing)
            {
                if (nextEvent == EventType.Cold)
                    return;
                StopSnow();
            }
        }

        /// <summary>
        /// These context menu entries start each effect with no delay from the inspector.
        /// </summary>
        [ContextMenu("Play")]
        public void Play()
        {
            StartRain(0);
        }

        [ContextMenu("Snow")]
        public void Snow()
        {
            StartSnow(0);
        }

        private void OnApplicationQuit()
        {
            groundMaterial.SetFloat("_FirstTexUVSet", 0);
        }
    }
}
