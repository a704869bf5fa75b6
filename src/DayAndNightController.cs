/*
 * Drives the day-night lighting. A position is mapped through curves to the rotation of the sun
 * and star pivot, to the sun and moon light intensities and to the scene's ambient color.
 * ExecuteFullCycle tweens the position through one whole day from the starting position. When the
 * position passes 1 the next day has begun, so the sun's peak intensity switches to the coming
 * event's weather and the running weather effects are swapped. With enableTest set, Update applies
 * dateTime every frame instead.
 */
using DG.Tweening;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Pelneno
{
    public class DayAndNightController : MonoBehaviour
    {
        [Header("Components")]
        [SerializeField]
        private Transform sunStarTR;
        [SerializeField]
        private Light sun;
        [SerializeField]
        private Light moon;
        
        [Header("Settings")]
        [SerializeField]
        private float startingPosition;
        [SerializeField]
        private AnimationCurve dayProgression;
        [SerializeField]
        private AnimationCurve sunIntensity;
        [SerializeField]
        private Gradient ambientColor;
        [SerializeField]
        private float fullCycleDuration;
        [SerializeField]
        private float normalSunIntensity;
        [SerializeField]
        private float cloudsSunIntensity;
        [SerializeField]
        private float rainSunIntensity;
        [SerializeField]
        private float snowSunIntensity;
        [SerializeField]
        private float heatSunIntensity;

        [Header("Test")]
        [SerializeField]
        private bool enableTest;
        [SerializeField, Range(0,1)]
        private float dateTime;

        private float sunMaxIntensity;
        private float currentPosition;
        private float fakePosition;
        private bool dayEnded;

        private void Awake()
        {
            // The sun starts at the normal peak until a cycle picks a peak for the next event.
            sunMaxIntensity = normalSunIntensity;
            SetStateAt(startingPosition);
        }

        private void Update()
        {
            if (enableTest)
                SetStateAt(dateTime);
        }

        private void SetStateAt(float position)
        {
            // Only the fractional part is used, so 1.25 and 0.25 give the same state before
            // dayProgression remaps it.
            currentPosition = dayProgression.Evaluate(position - Mathf.Floor(position));
            sunStarTR.rotation = Quaternion.Euler(360 * currentPosition, sunStarTR.rotation.y, sunStarTR.rotation.z);
            sun.intensity = sunMaxIntensity * sunIntensity.Evaluate(currentPosition);
            // The moon makes up what the sun lacks, so a sun intensity of 0.3 gives a moon
            // intensity of 0.7, and any sun intensity of 1 or more turns the moon off.
            moon.intensity = Mathf.Clamp01(1f - sun.intensity);
            RenderSettings.ambientLight = ambientColor.Evaluate(currentPosition);
        }

        public async UniTask ExecuteFullCycle(EventType nextEventType)
        {
            fakePosition = startingPosition;
            dayEnded = false;
            // fakePosition runs from startingPosition to startingPosition + 1 over
            // fullCycleDuration, and awaiting the tween makes the caller wait for the whole cycle.
            await DOTween.To(() => fakePosition, x => fakePosition = x, fakePosition + 1, fullCycleDuration)
                .OnUpdate(() => {
                    // The weather switch happens once per cycle, on the first update past 1. With
                    // startingPosition 0.4, for example, that is after the position has covered
                    // 0.6 of its range.
                    if(!dayEnded && fakePosition > 1) {
                        dayEnded = true;
                        // This is set before SetStateAt below, so the first frame of the new day
                        // already uses the new peak.
                        sunMaxIntensity = GetNextDaySunIntensity(nextEventType);
                        // The current effects are stopped before the new ones start.
                        GameLoopManager.Instance.WeatherController.StopRunningWeatherEffects(nextEventType);
                        StartWeatherEffect(nextEventType);
                    }
                    SetStateAt(fakePosition);
                }).ToUniTask();
        }

        private float GetNextDaySunIntensity(EventType eventType)
        {
            // Events with no value of their own, None among them, use the normal intensity.
            switch (eventType)
            {
                case EventType.Rain: return rainSunIntensity;
                case EventType.Clouds: return cloudsSunIntensity;
                case EventType.Cold: return snowSunIntensity;
                case EventType.Heatwave: return heatSunIntensity;
                default: return normalSunIntensity;
            }
        }

        private void StartWeatherEffect(EventType eventType)
        {
            // Only rain and cold start an effect; other events start none.
            if (eventType == EventType.Rain)
            {
                GameLoopManager.Instance.WeatherController.StartRain(0, RealSnowAndRain.RainParticleCollisionProcess.intensity.Moderate);
                return;
            }
            if (eventType == EventType.Cold)
            {
                GameLoopManager.Instance.WeatherController.StartSnow(0, RealSnowAndRain.SnowParticleCollisionProcess.intensity.Moderate);
                return;
            }
        }
    }
}
