/*
 * Fires a launcher at each child WeaponPoint's position in turn, waiting _fireRate seconds after
 * each launch, in shuffled order when _randomPoint is set. Points are gathered once in Awake, and
 * Initialize then waits _delayFireSecond before repeating full volleys. Each volley is followed by
 * a pause of _firePeriod seconds, and the loop runs until Stop halts the coroutines. In debug
 * mode, Start fires one volley directly, without the start delay.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Mortal.Battle
{
    public class PointWeaponSpawner : WeaponSpawner
    {
        #region 序列化變數
        [SerializeField]
        private WeaponLauncher _weaponLauncher;
        [SerializeField]
        private float _firePeriod = 10f;
        [SerializeField]
        private bool _randomPoint = false;
        [SerializeField]
        private float _fireRate = 1f;             // 發射間隔
        [SerializeField]
        private bool _debug = false;
        #endregion

        /// <summary>
        /// Filled once in Awake from child components and reordered in place by ShufflePoints.
        /// </summary>
        private List<WeaponPoint> _weaponPoints = new List<WeaponPoint>();                   // 武器發射點們
        private Coroutine _initCoroutine;
        private Coroutine _fireCorotine;

        private void Awake()
        {
            CreateWeaponPoints();
        }

        private void Start()
        {
            if (_debug)
                StartFire();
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
            WeaponPoint[] weaponPoints = this.GetComponentsInChildren<WeaponPoint>();
            foreach (WeaponPoint point in weaponPoints)
            {
                _weaponPoints.Add(point);
            }
        }

        private IEnumerator RepeatFire()
        {
            yield return new WaitForSeconds(_delayFireSecond);

            WaitForSeconds wait = new WaitForSeconds(_firePeriod);

            // Yielding the nested Fire iterator finishes the whole volley before the period wait,
            // so the period counts from the volley's last wait: with 3 points, a rate of 1 and a
            // period of 10, a volley starts every 13 seconds.
            while (true)
            {
                yield return Fire();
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
                ShufflePoints();

            foreach (WeaponPoint point in _weaponPoints)
            {
                _weaponLauncher.Launch(point.transform.position, 1f);
                yield return wait;
            }
        }

        private void ShufflePoints()
        {
            for (int i = 0; i < _weaponPoints.Count; i++)
            {
                WeaponPoint temp = _weaponPoints[i];
                // Integer Random.Range excludes its max, so any index from i to Count-1 may be
                // picked, which makes this a Fisher-Yates shuffle.
                int randomIndex = Random.Range(i, _weaponPoints.Count);
                _weaponPoints[i] = _weaponPoints[randomIndex];
                _weaponPoints[randomIndex] = temp;
            }
        }
    }
}
