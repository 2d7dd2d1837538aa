/*
 * Serializable inspector data: a cohesion recovery rate limited to the range 0 to 1, plus a flag.
 * Both are exposed read-only.
 */
using System;
using UnityEngine;

namespace Mortal.Battle
{
    [Serializable]
    public class RelaxWaterStat
    {
        [SerializeField]
        [Range(0f, 1f)]
        private float _cohesionRecoveryRate;

        [SerializeField]
        private bool _isNotFlee;

        public float CohesionRecoveryRate => _cohesionRecoveryRate;

        public bool IsNotFlee => _isNotFlee;
    }
}
