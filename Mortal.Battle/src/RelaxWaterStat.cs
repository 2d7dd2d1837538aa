/*
 * Serializable settings with a cohesion recovery rate limited to 0–1 in the inspector and a
 * not-flee flag, both exposed read-only.
 */
using UnityEngine;

namespace Mortal.Battle
{
    [System.Serializable]
    public class RelaxWaterStat
    {
        [SerializeField]
        [Range(0.0f, 1.0f)]
        private float _cohesionRecoveryRate = 0.0f;
        [SerializeField]
        private bool _isNotFlee = false;

        public float CohesionRecoveryRate => _cohesionRecoveryRate;
        public bool IsNotFlee => _isNotFlee;
    }
}
