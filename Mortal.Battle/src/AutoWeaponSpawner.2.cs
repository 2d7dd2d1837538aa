/*
 * Fires volleys from a weapon launcher once Initialize is called, after first waiting the
 * inherited _delayFireSecond. Each volley launches _fireCount shots _rate seconds apart. After
 * each shot the launcher moves back along z by _stepOffset, and it returns to its starting z when
 * the volley ends. With _auto set, volleys repeat every _period seconds for as long as the
 * component runs; otherwise exactly one volley fires. The launcher's transform position is the
 * only state the steps share.
 */
using System.Collections;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Battle
{
    public class AutoWeaponSpawner : WeaponSpawner
    {
        #region Serialize Field
        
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
        /// ShowIf hides this field in the inspector while _auto is false, and only the auto branch
        /// of RepeatFire reads it.
        /// </summary>
        [SerializeField,ShowIf("_auto")]
        private float _period = 5f;
        
        [SerializeField]
        private float _rate = 0.5f;

        [SerializeField]
        private float _stepOffset = 0.5f;

        #endregion
        
        #region Unity Method

        // Start is called before the first frame update
        void Start()
        {
        }
        #endregion

        #region Private Method

        public override void Initialize()
        {
            // Nothing starts in Start, so shots only begin once a caller invokes Initialize.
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
                var wait = new WaitForSeconds(_period);
                while (true)
                {
                    // Yielding the nested IEnumerator runs the whole volley before the period wait
                    // begins. With defaults of 5 shots at 0.5 s, a volley lasts 2.5 s, so each
                    // full cycle takes 7.5 s.
                    yield return FireCoroutine();
                    yield return wait;
                }
            }
            else
            {
                yield return FireCoroutine();
            }
        }

        private IEnumerator FireCoroutine()
        {
            var wait = new WaitForSeconds(_rate);

            // The starting z is saved so the stepped offsets below do not build up from one volley
            // to the next.
            var originZ = _weaponLauncher.transform.position.z;
            
            for (var count = 0; count < _fireCount; count++)
            {
                Fire();
                yield return wait;
                // With z starting at 0 and a step of 0.5, shots fire at 0, -0.5, -1, -1.5 and -2,
                // and the launcher sits at -2.5 when the loop ends.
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
            var z = _weaponLauncher.transform.position.z;
            z += offset;
            
            SetLaucherPosition(z);
        }

        private void Fire()
        {
            // Every shot uses the same serialized direction and a fixed 1f second argument.
            _weaponLauncher.Launch(_direction, 1f);  
        }

        private void SetLaucherPosition(float z)
        {
            var pos = _weaponLauncher.transform.position;
            pos.z = z;
            _weaponLauncher.transform.position = pos;
        }

        #endregion
    }
}
