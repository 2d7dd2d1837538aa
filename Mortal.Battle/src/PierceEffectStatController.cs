/*
 * Tells KnifeWeapon how many accepted hits a projectile survives. The knife is pooled once its hit
 * count reaches PierceCount. Unlimited reports int.MaxValue, which a hit counter won't
 * realistically reach.
 */
using NaughtyAttributes;
using System.ComponentModel.Design.Serialization;
using UnityEngine;

namespace Mortal.Battle
{
    public class PierceEffectStatController : MonoBehaviour, IPierceEffectStat
    {
        [SerializeField]
        [LabelAttribute("啟用穿刺")]
        private bool _isTriggerPierce = true;

        [SerializeField]
        [LabelAttribute("無限穿刺")]
        [ShowIf(nameof(_isTriggerPierce))]
        private bool _unlimited;

        [SerializeField]
        [LabelAttribute("可命中次數(含第一次)")]
        [ShowIf(EConditionOperator.And, nameof(_isTriggerPierce), nameof(IsLimited))]
        [MinValue(1)]
        private int _pierceCount = 2;

        /// <summary>
        /// When false, KnifeWeapon pools the knife after its first accepted hit regardless of
        /// PierceCount.
        /// </summary>
        public bool IsTriggerPierce => _isTriggerPierce;

        public int PierceCount
        {
            get
            {
                if (!_unlimited)
                {
                    return _pierceCount;
                }

                return int.MaxValue;
            }
        }

        /// <summary>
        /// Used by the ShowIf attribute to hide the count field while pierce is unlimited.
        /// </summary>
        private bool IsLimited()
        {
            return !_unlimited;
        }
    }
}
