/*
 * After each result, heals the source and lowers its paralysis and poison values while its health
 * percentage is below _threshold. The sequence is cast animation, optional VFX with sound and a
 * wait, health gain, accumulated-value reduction, then cast finish. At or above the threshold it
 * exits at once and shows neither cast step.
 */
using System.Collections;
using NaughtyAttributes;
using UnityEngine;
using Mortal.Core;

namespace Mortal.Combat
{
    [CreateAssetMenuAttribute(menuName = "Mortal/決鬥/狀態效果/回復/每回合恢復", fileName = "B_Heath_002")]
    public class B_Heath_002 : CombatStateEffectUnitScriptable
    {
        [SerializeField, Label("恢復百分比"), MinValue(0), MaxValue(1)]
        private float _healthRate;
        [SerializeField, Label("累積值恢復")]
        private int _weaponValue;
        [SerializeField, Label("特效")]
        private CombatVFXItem _vfxItem;
        [SerializeField, Label("血量門檻")]
        private float _threshold = 1;

        public override IEnumerator ApplyAfterResult(CombatStateEffectParameter param)
        {
            CombatActionController source = param.Source;
            if (source.Stat.CurrentHealthPct >= _threshold) {
                yield break;
            }
            yield return param.UI.Cast();
            if (_vfxItem.Prefab != null) {
                Vector3 pos = param.Source.Character.GetVFXPosition(_vfxItem.Position);
                // direct is true only when Relative is set and the source is not on the right.
                // Right-side sources use EnemyPrefab.
                bool direct = _vfxItem.Relative ? !param.Source.Character.RightPosition : false;
                GameObject vfxPrefab = param.Source.Character.RightPosition ? _vfxItem.EnemyPrefab : _vfxItem.Prefab;
                param.CombatManager.CreateVFX(vfxPrefab, pos, direct);
                SoundManager.Instance.PlaySound(_vfxItem.Sound.Key);
                yield return new WaitForSeconds(_vfxItem.Duration);
            }
            if (_healthRate > 0) {
                // The heal is rounded up: max health 150 at rate 0.05 gives 7.5, healed as 8.
                int health = Mathf.CeilToInt(source.Stat.MaxHealthValue * _healthRate);
                yield return param.CombatManager.DisplayHealth(health, source);
                yield return source.ModifyHealth(health);
            }
            if (_weaponValue > 0) {
                int value = _weaponValue * -1;
                // Both reductions start before either is awaited, so they run together.
                Coroutine modifyParalyzed = param.CombatManager.StartCoroutine(source.ModifyParalyzedValue(value));
                Coroutine modifyPoison = param.CombatManager.StartCoroutine(source.ModifyPoisonValue(value));
                yield return modifyParalyzed;
                yield return modifyPoison;
            }
            yield return param.UI.CastFinish();
        }
    }
}
