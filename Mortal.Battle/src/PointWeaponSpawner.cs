/*
 * Fires at every WeaponPoint found among this object's children, one after another. Awake collects
 * the points once. Initialize starts RepeatFire, which waits _delayFireSecond and then repeats a
 * full pass followed by _firePeriod. A pass optionally shuffles the list, then passes each point's
 * position to Launch with _fireRate seconds between shots.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Mortal.Battle
{
    public class PointWeaponSpawner : WeaponSpawner
    {
        [SerializeField]
        private float _firePeriod = 10f;

        [SerializeField]
        private float _fireRate = 1f;

        [SerializeField]
        private WeaponLauncher _weaponLauncher;

        [SerializeField]
        private bool _randomPoint;

        [SerializeField]
        private bool _debug;

        private List<WeaponPoint> _weaponPoints = new List<WeaponPoint>();

        private Coroutine _initCoroutine;

        private Coroutine _fireCorotine;

        private void Awake()
        {
            CreateWeaponPoints();
        }

        private void Start()
        {
            // With _debug on, one pass starts from Start, without Initialize and without the
            // initial delay.
            if (_debug)
            {
                StartFire();
            }
        }

        public override void Initialize()
        {
            _initCoroutine = StartCoroutine(RepeatFire());

        }

        public override void Stop()
        {
            base.Stop();
        }

        private void CreateWeaponPoints()
        {
            var points = GetComponentsInChildren<WeaponPoint>();
            foreach (var item in points)
            {
                _weaponPoints.Add(item);
            }
        }

        private IEnumerator RepeatFire()
        {
            yield return new WaitForSeconds(_delayFireSecond);
            WaitForSeconds wait = new WaitForSeconds(_firePeriod);
            while (true)
            {
                yield return Fire();
                // The period follows the whole pass: 4 points, rate 1 and period 10 give a 14 s
                // cycle.
                yield return wait;
            }
        }

        private void StartFire()
        {
            _fireCorotine = StartCoroutine(Fire());
        }

        private IEnumerator Fire()
        {
            WaitForSeconds wait = new WaitForSeconds(_fireRate);
            if (_randomPoint)
            {
                ShufflePoints();
            }


            foreach (var item in _weaponPoints)
            {
                _weaponLauncher.Launch(item.transform.position, 1f);
                yield return wait;
            }
        }
        /// <summary>
        /// Fisher–Yates shuffle in place. The integer Random.Range excludes its upper bound, so
        /// index i swaps with one of positions i to Count−1 and every order is equally likely. The
        /// new order carries over to later passes.
        /// </summary>
        private void ShufflePoints()
        {
            for (int i = 0; i < _weaponPoints.Count; ++i)
            {
                var item = _weaponPoints[i];
                int randomIndex = Random.Range(i, _weaponPoints.Count);
                _weaponPoints[i] = _weaponPoints[randomIndex];
                _weaponPoints[randomIndex] = item;
            }
        }
    }
}
