/*
 * Runs a two-action skill built around money on the field. Action1 starts one CollectMoney
 * coroutine per Money object found and shakes the caster; each coroutine adds its Money's Count to
 * _count when that Money arrives and returns it to its pool. Action1 waits only for the shake
 * sequence, so collection coroutines can still be running after it ends. Action2 drops
 * _dropHealthCount pooled items of type 補體力 above the caster and launches one weapon at a random
 * Character within _attackRadius. Every stretch between yields is wrapped in a Begin/End pair of
 * AccessibilityRuntime calls.
 */
using DG.Tweening;

using LegendOfMortalAccessibilityMod;

using Mortal.Core;

using NaughtyAttributes;
using System.Collections;
using UnityEngine;

namespace Mortal.Battle
{
    public class SkillBrother4 : BattleSkillController
    {
        #region 物件參考
        [Header("物件參考")]
        [SerializeField] GameObject _render;
        [SerializeField] WeaponLauncher _weaponLauncher;
        #endregion

        #region 角色特效
        [Header("角色特效")]
        [SerializeField, Label("煙塵1")] ParticleSystem _dustVFX_1;
        [SerializeField, Label("吸收特效")] ParticleSystem _collectVFX_1;
        [SerializeField, Label("丟特效")] ParticleSystem _throwVFX_1;
        #endregion

        #region 音效
        [Header("音效")]
        [SerializeField] SoundData _throwSound;
        [SerializeField] SoundData _moneySound;
        #endregion

        #region 技能設定
        [Header("技能設定")]
        [SerializeField, Label("攻擊半徑")] float _attackRadius = 10;
        [SerializeField] int _dropHealthCount = 5;
        [SerializeField, Label("震動時間")] float _shakeDuration = 1.5f;
        [SerializeField] float _shakeStr = 3f;
        [SerializeField] int _shakeVibrato = 1;
        /// <summary>
        /// Running total of collected Money counts; Action1 resets it and only CollectMoney adds to
        /// it.
        /// </summary>
        private int _count = 0;
        #endregion

        private void OnDrawGizmosSelected()
        {
            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(transform.position, _attackRadius);
        }

        public override IEnumerator Intro()
        {
            AccessibilityRuntime.BeginRealtimePlayerDamageIfOwned(this);
            _dustVFX_1.Play();
            AccessibilityRuntime.EndRealtimePlayerDamageIfOwned(this);
            yield return null;
            AccessibilityRuntime.BeginRealtimePlayerDamageIfOwned(this);
            AccessibilityRuntime.EndRealtimePlayerDamageIfOwned(this);
        }

        public override IEnumerator Action1()
        {
            AccessibilityRuntime.BeginRealtimePlayerDamageIfOwned(this);
            _collectVFX_1.Play();
            _count = 0;
            // Only Money present at this moment is collected; if none is found, only the shake
            // runs.
            Money[] moneys = FindObjectsOfType<Money>();

            // The sequence holds only the shake, joined at time zero, so its length is
            // _shakeDuration (1.5 seconds by default), and that alone sets how long Action1 waits.
            Sequence seq = DOTween.Sequence();

            // Each Money gets its own coroutine, so all of them move toward the caster at the same
            // time.
            foreach (var item in moneys) StartCoroutine(CollectMoney(item));
            seq.Join(transform.DOShakePosition(_shakeDuration, _shakeStr, _shakeVibrato));

            var completion = seq.WaitForCompletion();
            AccessibilityRuntime.EndRealtimePlayerDamageIfOwned(this);
            yield return completion;
            AccessibilityRuntime.BeginRealtimePlayerDamageIfOwned(this);
            _collectVFX_1.Stop();
            AccessibilityRuntime.EndRealtimePlayerDamageIfOwned(this);
        }

        IEnumerator CollectMoney(Money money)
        {
            AccessibilityRuntime.BeginRealtimePlayerDamageIfOwned(this);
            // Waits on whatever StartMoveTo returns, then adds the amount, returns the object to
            // its pool and plays the money sound.
            var move = money.StartMoveTo(transform);
            AccessibilityRuntime.EndRealtimePlayerDamageIfOwned(this);
            yield return move;
            AccessibilityRuntime.BeginRealtimePlayerDamageIfOwned(this);
            _count += money.Count;
            money.ReturnToPool();
            SoundManager.Instance.PlaySound(_moneySound.Key);
            AccessibilityRuntime.EndRealtimePlayerDamageIfOwned(this);
        }

        public override IEnumerator Action2()
        {
            AccessibilityRuntime.BeginRealtimePlayerDamageIfOwned(this);
            _throwVFX_1.Play();
            Vector3 pos = transform.position;
            // Items spawn one unit above the caster.
            pos.y += 1f;
            SoundManager.Instance.PlaySound(_throwSound.Key);
            // Spawns _dropHealthCount items, 5 by default, all at the same point in one frame.
            for (int i = 0; i < _dropHealthCount; i++)
            {
                DropItemPool.GetFromPool(DropItemType.補體力).Setup(pos, Quaternion.identity, 3, 5);
            }
            // A single target is sampled once; when the sphere is empty or the collider has no
            // Character, no weapon is launched.
            Collider[] hits = Physics.OverlapSphere(transform.position, _attackRadius, (int)_layerMask);
            if (hits.Length != 0)
            {
                int randomIndex = Random.Range(0, hits.Length);
                Character character = hits[randomIndex].GetComponent<Character>();
                if (character != null)
                {
                    _weaponLauncher.Launch(character.transform.position, 1f);
                }
            }
            AccessibilityRuntime.EndRealtimePlayerDamageIfOwned(this);
            yield return null;
            AccessibilityRuntime.BeginRealtimePlayerDamageIfOwned(this);
            AccessibilityRuntime.EndRealtimePlayerDamageIfOwned(this);
        }
    }
}
