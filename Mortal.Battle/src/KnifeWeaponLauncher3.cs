/*
 * Fires _defaultFireCount volleys _fireRate apart, each spawning _defaultWeaponCount knives in a
 * fan. OnEnable overwrites both counts from the conversion data when it is present. Within a
 * volley, index 0 flies straight along x. Later knives alternate sides: their aim z shifts by the
 * lateral distance the fan angle produces over the flight distance, and their yaw turns by the
 * same angle steps, so path and facing agree.
 */
using System.Collections;
using Mortal.Core;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Battle
{
    public class KnifeWeaponLauncher3 : WeaponLauncher
    {
        [SerializeField][Label("預設")] private int _defaultFireCount = 1;
        [Header("發射次數")]
        [SerializeField][Label("數值轉換")] private StatConvertCollectionData _fireCountConvertData;
        [SerializeField][Label("預設")] private int _defaultWeaponCount = 1;
        [Header("發射數量")]
        [SerializeField][Label("數值轉換")] private StatConvertCollectionData _weaponCountConvertData;
        [SerializeField][Label("發射角度偏移")][MinValue(0f)] private float _angleOffset = 15f;
        private float _fireRate = 0.1f;

        /// <summary>
        /// This runs on every enable, so a re-enabled launcher picks up current summaries. Rounding
        /// turns 2.4 into 2 and 2.6 into 3.
        /// </summary>
        private void OnEnable()
        {
            if(_fireCountConvertData != null)
                _defaultFireCount = Mathf.RoundToInt(_fireCountConvertData.GetSummary());
            
            if(_weaponCountConvertData != null)
                _defaultWeaponCount = Mathf.RoundToInt(_weaponCountConvertData.GetSummary());
        }
        
        public override void Launch(Vector3 target, float damageMultiplier)
    	{
    	    StartCoroutine(Fire(target, _defaultFireCount, damageMultiplier));
    	}
        
        private IEnumerator Fire(Vector3 target, int maxCount, float damageMultiplier)
        {
            var wait = new WaitForSeconds(_fireRate);
            // The direction is fixed once per Fire call, so every volley in it keeps the same side
            // even if the launcher moves.
            var direction = target.DirectionIgnoreUpAxis(transform.position);
            // The sign is +1 when the target is to the left and −1 otherwise. It mirrors the fan's
            // yaw for each side.
            var sign = direction.x < 0 ? 1 : -1;

            for(var count = 0; count < maxCount; count++)
            {
                var launchPosition = transform.position;
                // Volleys stagger along z as in KnifeWeaponLauncher1: 0, −0.2, 0.2, −0.4 for
                // counts 0–3.
                var offset = GetIndexOffset(count, .2f);
                launchPosition.z += offset;

                for(var index = 0; index < _defaultWeaponCount; index++)
                {
                    var targetPosition = GetHorizontalTargetPosition(launchPosition, target);
                    if (index > 0)
                    {
                        // With 15°, tan gives about 0.268, so the step is about 2.68. Indices 1–4
                        // shift the aim z by −2.68, 2.68, −5.36, 5.36.
                        var horizontalAngleOffset = GetIndexAngleOffset(index, _angleOffset);
                        targetPosition.z += horizontalAngleOffset;
                    }

                    var weapon = WeaponManager.Instance.CreateWeapon(_weaponPrefab.gameObject, launchPosition);
                    weapon.SetActive(true);

                    var w = weapon.GetComponent<Weapon>();
                    // Yaw follows the same pattern: indices 1–4 give −15°, 15°, −30°, 30°, then
                    // multiplied by the side sign.
                    var angle = GetIndexAngle(index, _angleOffset);
                    w.transform.rotation = Quaternion.Euler(0, angle * sign,0);
                    w.DamageMultiplier = damageMultiplier;
                    w.WeaponTarget = _weaponTarget;
                    w.Character = _character;
                    w.Attack(targetPosition);
                }

                yield return wait;
            }
        }
    }
}
