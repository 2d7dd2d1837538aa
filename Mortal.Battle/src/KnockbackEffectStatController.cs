/*
 * Holds inspector-set knockback settings behind IKnockbackEffectStat. Weapon.TryKnockback finds
 * this on the weapon and bails out when it is disabled. It then rolls Random.value against
 * KnockbackRate and pushes the target with KnockbackForce along a direction derived from
 * Direction.
 */
using NaughtyAttributes;
using System;
using System.ComponentModel.Design.Serialization;
using UnityEngine;

namespace Mortal.Battle
{
    public class KnockbackEffectStatController : MonoBehaviour, IKnockbackEffectStat
    {
        [SerializeField]
        [LabelAttribute("啟用擊退")]
        private bool _isTriggerKnockback = true;

        [SerializeField]
        [LabelAttribute("擊退方向")]
        [ShowIf(nameof(_isTriggerKnockback))]
        private KnockbackDirection _direction;

        [SerializeField]
        [LabelAttribute("擊退力道(位移約為 力道 / 15)")]
        [MinValue(0f)]
        [ShowIf(nameof(_isTriggerKnockback))]
        private float _force = 30;

        /// <summary>
        /// TryKnockback fails when Random.value &gt;= rate, so 0 never knocks back and 0.3 fires
        /// about 30% of the time.
        /// </summary>
        [SerializeField]
        [LabelAttribute("觸發機率")]
        [Range(0, 1)]
        [ShowIf(nameof(_isTriggerKnockback))]
        private float _rate = 1;

        public bool IsTriggerKnockback => _isTriggerKnockback;

        public float KnockbackForce => _force;

        public float KnockbackRate => _rate;

        public KnockbackDirection Direction => _direction;
    }
}
