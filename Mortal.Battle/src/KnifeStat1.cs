/*
 * Knife weapon stats that add a projectile count, at least 1 in the inspector and 1 by default,
 * and whether projectiles pierce.
 */
using NaughtyAttributes;
using System;
using UnityEngine;

namespace Mortal.Battle
{
    /// <summary>鋼球數值</summary>
    [Serializable]
    public class KnifeStat1 : WeaponGeneralStat
    {
        [SerializeField, MinValue(1), Label("發射數量"), AllowNesting] private int _fireCount = 1;

        [SerializeField, Label("是否穿透"), AllowNesting] private bool _pierce;

        public int FireCount => _fireCount;
        public bool Pierce => _pierce;
    }
}
