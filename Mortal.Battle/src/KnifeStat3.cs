/*
 * Knife weapon stats that add two inspector-edited counts, the number of attacks and the number of
 * weapons launched, each defaulting to 1.
 */
using NaughtyAttributes;
using System;
using UnityEngine;

namespace Mortal.Battle
{
    [Serializable]
    public class KnifeStat3 : WeaponGeneralStat
    {
        [SerializeField, Label("攻擊次數"), AllowNesting] private int _fireCount = 1;
        [SerializeField, Label("發射數量"), AllowNesting] private int _weaponCount = 1;

        public int FireCount => _fireCount;
        public int WeaponCount => _weaponCount;
    }
}
