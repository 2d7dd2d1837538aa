/*
 * Fires bursts of shots from a WeaponLauncher and steps it along the z axis between shots.
 * Initialize starts RepeatFire. RepeatFire waits the inherited _delayFireSecond. When _auto is set
 * it then runs FireCoroutine bursts forever, with _period between them; otherwise it fires a
 * single burst. Each burst fires _fireCount shots _rate seconds apart and moves the launcher back
 * by _stepOffset after every shot. It restores the starting z at the end, so the next burst begins
 * from the same place.
 */
using System.Collections;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Battle
{
    public class AutoWeaponSpawner : WeaponSpawner
    {
        [SerializeField]
        private WeaponLauncher _weaponLauncher;
        [SerializeField]
        private GameEdge _gameEdgeData;
        [SerializeField]
        private Vector3 _direction = Vector3.zero;
        [SerializeField]
        private int _fireCount = 5;
        [SerializeField]
        private bool _auto = true;
        /// <summary>
        /// _period is only read when _auto is on, which is why the inspector hides it otherwise.
        /// </summary>
        [SerializeField, ShowIf("_auto")]
        private float _period = 5f;
        [SerializeField]
        private float _rate = 0.5f;
        [SerializeField]
        private float _stepOffset = 0.5f;

        // Start is called before the first frame update
        private void Start() { }

        public override void Initialize()
        {
            StartCoroutine(RepeatFire());
        }

        private void StartFire()
        {
            StartCoroutine(FireCoroutine());
        }

        private IEnumerator RepeatFire()
        {
            yield return new WaitForSeconds(_delayFireSecond);
            if (_auto)
            {
                WaitForSeconds wait = new WaitForSeconds(_period);
                // The period counts from the end of a burst, so with defaults a cycle is about 5 ×
                // 0.5 + 5 = 7.5 s.
                while (true)
                {
                    // Yielding the enumerator runs the burst as a nested coroutine, so the wait
                    // below only starts once all its shots are done.
                    yield return FireCoroutine();
                    yield return wait;
                }
            }

            yield return FireCoroutine();
        }

        private IEnumerator FireCoroutine()
        {
            WaitForSeconds wait = new WaitForSeconds(_rate);
            // Captured once so the launcher returns here after the burst, even though each shot
            // shifts it.
            float originZ = _weaponLauncher.transform.position.z;

            for (int count = 0; count < _fireCount; count++)
            {
                //發射武器
                Fire();


                yield return wait;

                // With defaults, shots land at z = origin, −0.5 … −2.
                OffsetWeaponLauncerPosition(_stepOffset * -1f);
            }

            SetLaucherPosition(originZ);
        }

        private void ChangeWeaponLauncherPosition(float z)
        {
            var pos = _weaponLauncher.transform.position;
            pos.z = z;
            _weaponLauncher.transform.position = pos;
        }


        private void OffsetWeaponLauncerPosition(float offset)
        {
            float pos = _weaponLauncher.transform.position.z;
            pos += offset;
            SetLaucherPosition(pos);
        }

        private void Fire()
        {
            _weaponLauncher.Launch(_direction, 1f);
        }

        private void SetLaucherPosition(float z)
        {
            var pos = _weaponLauncher.transform.position;
            pos.z = z;
            _weaponLauncher.transform.position = pos;
        }
    }
}
