/*
 * Caches the TrailRenderer on the same object and clears it on every enable, so points recorded
 * before disabling are not drawn.
 */
using UnityEngine;

namespace Mortal.Core
{
    public class TrailClearFixed : MonoBehaviour
    {
        private TrailRenderer _trailRenderer;

        private void Awake()
        {
            _trailRenderer = GetComponent<TrailRenderer>();
        }

        private void OnEnable()
        {
            _trailRenderer.Clear();
        }
    }
}
