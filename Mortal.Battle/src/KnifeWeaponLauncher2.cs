/*
 * Launches one knife from the launcher toward a point a fixed horizontal distance to the target's
 * side. It passes along the multiplier, target filter and owner.
 */
using Mortal.Core;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Battle
{
    public class KnifeWeaponLauncher2 : WeaponLauncher
    {
        [SerializeField] private KnifeStatData2 _statData;
        
        public override void Launch(Vector3 target, float damageMultiplier)
        {
            var launchPosition = transform.position;
            // Only the side of the target along x matters. The knife's aim keeps the launcher's
            // own y and z.
            var targetPosition = GetHorizontalTargetPosition(launchPosition, target);
            
            var weapon = WeaponManager.Instance.CreateWeapon(_weaponPrefab.gameObject, launchPosition);
            weapon.SetActive(true);

            var w = weapon.GetComponent<Weapon>();
            w.DamageMultiplier = damageMultiplier;
            w.WeaponTarget = _weaponTarget;
            w.Character = _character;
            w.Attack(targetPosition);
        }
    }
}
