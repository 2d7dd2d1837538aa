/*
 * Caches the TrailRenderer on the same object and wipes its points every time the component is
 * enabled.
 */
using UnityEngine;

namespace Mortal.Core
{
    /// <summary>
    /// 修正動畫中整個動畫物件被SetActive(false), 會導致Trail的在重新播放時乘留在軌跡內, 所以在啟動時進行清除
    /// </summary>
    public class TrailClearFixed : MonoBehaviour
    {
        private TrailRenderer _trailRenderer;

        private void Awake()
        {
            // Awake runs before the first OnEnable, so the renderer is cached before Clear is
            // first called.
            _trailRenderer = GetComponent<TrailRenderer>();
        }

        private void OnEnable()
        {
            _trailRenderer.Clear();
        }
    }
}
