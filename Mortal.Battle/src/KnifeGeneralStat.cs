/*
 * Holds inspector-editable stats for three knife variants, each extending the shared weapon stats
 * with its own firing or on-hit options. The classes carry data only and expose it through
 * read-only properties.
 */
using System;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Battle
{
    [Serializable]
    public class KnifeStat1 : WeaponGeneralStat
    {
        /// <summary>
        /// This starts at 1 and cannot be set below 1 in the inspector, so at least one projectile
        /// is always configured.
        /// </summary>
        [SerializeField]
        [Label("發射數量")]
        [MinValue(1)]
        [AllowNesting]
        private int _fireCount = 1;
        public int FireCount => _fireCount;


        [SerializeField]
        [Label("是否穿透")]
        [AllowNesting]
        private bool _pierce;
        public bool Pierce => _pierce;
    }

    [Serializable]
    public class KnifeStat2 : WeaponGeneralStat
    {
        [SerializeField]
        [Label("觸發爆散攻擊")]
        [AllowNesting]
        private bool _diffusion;
        public bool Diffusion => _diffusion;


        /// <summary>
        /// This is editable only while _diffusion is on, and the value remains stored when it is
        /// off.
        /// </summary>
        [SerializeField]
        [Label("觸發爆散攻擊")]
        [EnableIf("_diffusion")]
        [MinValue(0)]
        [AllowNesting]
        private float _diffustionDamage;
        public float DiffusionDamage => _diffustionDamage;

        [SerializeField]
        [Label("硬直發生率")]
        [MinValue(0)]
        [MaxValue(1)]
        [AllowNesting]
        private float _stiffRate;
        public float StiffRate => _stiffRate;
    }

    [Serializable]
    public class KnifeStat3 : WeaponGeneralStat
    {
        /// <summary>
        /// Both counts default to 1 and carry no inspector bounds, unlike FireCount in KnifeStat1.
        /// </summary>
        [SerializeField]
        [Label("攻擊次數")]
        [AllowNesting]
        private int _fireCount = 1;
        public int FireCount => _fireCount;

        [SerializeField]
        [Label("發射數量")]
        [AllowNesting]
        private int _weaponCount = 1;
        public int WeaponCount => _weaponCount;
    }
}
