/*
 * Links a weapon's upgrade data to its launcher prefab and firing effect. Key forwards to the
 * upgrade data's own Key on each read, so it tracks that asset and needs _upgradeItemData to be
 * assigned.
 */
using Mortal.Core;
using System;
using UnityEngine;

namespace Mortal.Battle
{
    [Serializable]
    public class WeaponReferenceItem
    {
        [SerializeField] private UpgradeItemData _upgradeItemData;
        [SerializeField] private GameObject _weaponLauncherPrefab;
        [SerializeField] private GameObject _fireVFX;

        /// <summary>武器對應到技能表的 Key</summary>
        public string Key => _upgradeItemData.Key;

        /// <summary>技能提升效果</summary>
        public UpgradeItemData UpgradeItem => _upgradeItemData;

        /// <summary>武器發射器</summary>
        public GameObject WeaponLauncherPrefab => _weaponLauncherPrefab;

        /// <summary>武器發射特效</summary>
        public GameObject FireVFX => _fireVFX;
    }
}
