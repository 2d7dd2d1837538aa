/*
 * Bundles an upgrade item with the launcher prefab and fire effect used for it, all assigned in
 * the inspector.
 */
using System;
using Mortal.Core;
using UnityEngine;
namespace Mortal.Battle
{
    [Serializable]
    public class WeaponReferenceItem
    {
        [SerializeField]
        private UpgradeItemData _upgradeItemData;
        /// <summary>
        /// Key is read through the upgrade item, so that reference must be assigned before Key is
        /// used.
        /// </summary>
        public string Key => _upgradeItemData.Key;
        public UpgradeItemData UpgradeItem => _upgradeItemData;

        [SerializeField]
        private GameObject _weaponLauncherPrefab;
        public GameObject WeaponLauncherPrefab => _weaponLauncherPrefab;

        [SerializeField]
        private GameObject _fireVFX;
        public GameObject FireVFX => _fireVFX;
    }
}
