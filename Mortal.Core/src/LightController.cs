using System.Collections;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Experimental.Rendering.Universal;

namespace Mortal.Core
{
    /// <summary>
    /// Flashes a 2D light: the intensity rises to its peak and falls back to dark over the duration.
    /// </summary>
    public class LightController : MonoBehaviour
    {
        [SerializeField] private Light2D _light;
        [SerializeField, Label("最大亮度")] private float _maxIntensity = 1f;
        [SerializeField, Label("時間")] private float _duration = 0.5f;

        public void SetMax(float intensity)
        {
            _maxIntensity = intensity;
        }

        public IEnumerator StartLight()
        {
            float half = _duration / 2f;
            for (float t = 0f; t < _duration; t += Time.deltaTime)
            {
                _light.intensity = _maxIntensity * (1f - Mathf.Abs(t - half) / half);
                yield return null;
            }
            _light.intensity = 0f;
        }
    }
}
