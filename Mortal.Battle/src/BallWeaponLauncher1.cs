/*
 * Throws _defaultFireCount ball weapons in the same frame from the launcher position. Each ball
 * aims at the target jittered by the inherited _offset, and every shot after the first is
 * scattered further inside a disk. Each spawned weapon receives the multiplier, target filter and
 * owning character before Attack, so its damage pass can use them.
 */
using Mortal.Core;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Battle
{
    public class BallWeaponLauncher1 : WeaponLauncher
    {
        [SerializeField][Label("預設")] private int _defaultFireCount = 1;
        [Header("發射次數")]
        [SerializeField][Label("數值轉換")] private StatConvertCollectionData _fireCountConvertData;
        [SerializeField][Label("半徑偏移量")] private float _radiusOffset = 0.5f;
        private float _fireRate = 0.1f;

        public override void Launch(Vector3 target, float damageMultiplier)
        {
            if (_weaponPrefab == null) return;

            for(int i = 0; i < _defaultFireCount; i++)
            {
                var position = transform.position;
                var targetX = target.x + Random.Range(-_offset, _offset);
                var targetZ = target.z + Random.Range(-_offset, _offset);
                // The target height is used only with _useTargetUpAxis. BallWeapon flattens the
                // landing height to 0.5 in any case.
                var targetY = _useTargetUpAxis ? target.y : position.y;
                var finalTarget = new Vector3(targetX, targetY, targetZ);

                // The first shot keeps only the square jitter. Later shots add a random point
                // within a circle of radius _radiusOffset, up to 0.5 units on the x/z plane by
                // default.
                if (i > 0)
                {
                    var randomDisk = Random.insideUnitCircle * _radiusOffset;
                    finalTarget.x += randomDisk.x;
                    finalTarget.z += randomDisk.y;
                }

                var weapon = WeaponManager.Instance.CreateWeapon(_weaponPrefab.gameObject, position);
                weapon.SetActive(true);

                var w = weapon.GetComponent<Weapon>();
                w.DamageMultiplier = damageMultiplier;
                w.WeaponTarget = _weaponTarget;
                w.Character = _character;
                w.Attack(finalTarget);
            }
        }
    }
}
