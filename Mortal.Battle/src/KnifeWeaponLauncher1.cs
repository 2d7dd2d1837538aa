/*
 * Fires _defaultFireCount knives one after another, _fireRate (0.1 s) apart, from a coroutine.
 * Each knife flies horizontally a fixed distance toward the target's side. Successive shots are
 * staggered along z by GetIndexOffset, so they travel on parallel lines.
 */
using System.Collections;
using Mortal.Core;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Battle
{
    public class KnifeWeaponLauncher1 : WeaponLauncher
    {
        [SerializeField][Label("預設")] private int _defaultFireCount = 1;
        [Header("發射次數")]
        [SerializeField][Label("數值轉換")] private StatConvertCollectionData _fireCountConvertData;
        private float _fireRate = 0.1f;

        public override void Launch(Vector3 target, float damageMultiplier)
        {
            StartCoroutine(Fire(target, _defaultFireCount, damageMultiplier));
        }

        private IEnumerator Fire(Vector3 target, int maxCount, float damageMultiplier)
        {
            var wait = new WaitForSeconds(_fireRate);
            var count = 0;

            while(count < maxCount)
            {
                // The launch position is read again on every shot, so later knives follow a moving
                // launcher.
                var launchPosition = transform.position;
                var direction = target.DirectionIgnoreUpAxis(launchPosition);
                // The aim point is 10 units left or right of the launch point, not the target
                // itself.
                var targetPosition = GetHorizontalTargetPosition(launchPosition, target);
                // For counts 0–4, the offsets are 0, −0.2, 0.2, −0.4, 0.4. Launch and aim points
                // shift by the same amount, so the paths stay parallel.
                var offset = GetIndexOffset(count, .2f);
                targetPosition.z += offset;
                launchPosition.z += offset;

                var weapon = WeaponManager.Instance.CreateWeapon(_weaponPrefab.gameObject, launchPosition);
                weapon.SetActive(true);

                var w = weapon.GetComponent<Weapon>();
                w.DamageMultiplier = damageMultiplier;
                w.WeaponTarget = _weaponTarget;
                w.Character = _character;
                w.Attack(targetPosition);

                // The wait also follows the last shot, so the coroutine ends 0.1 s after it.
                yield return wait;
                count++;
            }
        }
    }
}
