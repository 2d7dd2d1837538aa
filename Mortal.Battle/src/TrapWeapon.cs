/*
 * Runs one trap from spawn to removal. Start shows a life effect sized to the trigger radius,
 * waits one second and fixes any ITrapAreaStat at the trap's position. It then checks each frame
 * for colliders on _attackLayer inside the trigger radius until LifeTime runs out. On the first
 * hit it explodes once, damaging every Character within the attack radius, and the trap then
 * removes its effect and itself. Stats come from an ITrapGeneralStat on the same object.
 */
using System.Collections;
using UnityEngine;

namespace Mortal.Battle
{
    public class TrapWeapon : MonoBehaviour
    {
        [SerializeField]
        private bool _triggerDestory = true;

        [SerializeField]
        private LayerMask _attackLayer;
        [SerializeField]
        private GameObject _lifeEffectPrefab;
        [SerializeField]
        private GameObject _explosionEffectPrefab;

        /// <summary>
        /// Not serialized. The trap is inert for this first second, so its total life is about
        /// LifeTime + 1 s, e.g. 6 s for a LifeTime of 5.
        /// </summary>
        private float _delayTime = 1f;

        private ITrapGeneralStat _trapStat;

        private float _currentLifeTime;

        private void Awake()
        {
            _trapStat = GetComponent<ITrapGeneralStat>();
            _currentLifeTime = 0f;
        }

        private void Start()
        {
            StartCoroutine(StartTrapCoroutine());
        }

        private void OnDrawGizmosSelected()
        {

            // _trapStat is cached in Awake, so the gizmos appear only during play.
            if (_trapStat == null)
            {
                return;
            }
            Gizmos.color = Color.white;
            Gizmos.DrawWireSphere(transform.position, _trapStat.TriggerRadius);
            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(transform.position, _trapStat.AttackRadius);
        }

        private IEnumerator StartTrapCoroutine()
        {
            var effect = Instantiate(_lifeEffectPrefab, transform.position, Quaternion.identity);
            var effectVFX = effect.GetComponent<DropEffectVFX>();
            effectVFX.Setup(_trapStat.TriggerRadius);
            effectVFX.PlayEffect();


            yield return new WaitForSeconds(_delayTime);

            //將範圍固定
            var areaStat = GetComponent<ITrapAreaStat>();
            if (areaStat != null)
            {
                var pos = transform.position;
                pos.y = 0.5f; //固定Y
                areaStat.Setup(pos);
            }

            // Read once, so later stat changes neither extend nor shorten this trap's life.
            float lifeTime = _trapStat.LifeTime;
            while (_currentLifeTime < lifeTime)
            {
                _currentLifeTime += Time.deltaTime;

                if (IsTriggerSomething())
                {
                    //觸發後直接離場
                    if (_triggerDestory)
                    {
                        Destroy(effect.gameObject);
                    }
                    // Pushing the timer to the limit ends the loop after this frame, so
                    // TriggerAttack runs at most once per trap.
                    _currentLifeTime = lifeTime;
                    TriggerAttack();
                }
                yield return null;
            }

            Destroy(effect);
            Destroy(gameObject);
        }

        private bool IsTriggerSomething()
        {
            var hitColliders = Physics.OverlapSphere(transform.position, _trapStat.TriggerRadius, _attackLayer);

            return hitColliders.Length != 0;
        }

        private void TriggerAttack()
        {
            var effect = Instantiate(_explosionEffectPrefab, transform.position, Quaternion.identity);
            var effectVFX = effect.GetComponent<DropEffectVFX>();

            float radius = _trapStat.AttackRadius;
            effectVFX.Setup(radius);
            effectVFX.PlayEffect();

            //索敵
            var hitColliders = Physics.OverlapSphere(transform.position, radius, _attackLayer);

            foreach (var item in hitColliders)
            {
                //傷害
                var character = item.GetComponent<Character>();
                // Each collider found is expected to carry a Character. Its DefenceRate feeds
                // WeaponUtils.GetDamage together with the trap's damage and critical rate.
                var dmagaeResult = WeaponUtils.GetDamage(_trapStat.Damage, _trapStat.CriticalRate, character.DefenceRate);
                character.TakeDamage(dmagaeResult.Damage, dmagaeResult.IsCriticalHit, true);
            }

            //效果
            var slowEffect = GetComponent<ISlowEffectStat>();
            if (slowEffect != null && slowEffect.IsTriggerSlow)
            {
                Debug.Log("Slow character");
            }
        }
    }
}
