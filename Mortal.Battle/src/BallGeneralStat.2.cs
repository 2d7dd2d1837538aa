/*
 * Adds an inspector-edited attack radius, clamped from 0 to 10, to the shared weapon stats of the
 * ball weapon family.
 */
using NaughtyAttributes;
using System;
using UnityEngine;

namespace Mortal.Battle
{
    /// <summary>球類型武器通用數值</summary>
    [Serializable]
    public abstract class BallGeneralStat : WeaponGeneralStat
    {
        [SerializeField, Label("攻擊半徑"), MinValue(0), MaxValue(10), AllowNesting]
        private float _radius;

        /// <summary>攻擊半徑</summary>
        public float Radius => _radius;
    }
}
