/*
 * On a turn where the source's action is 備揍, this heals the source by a share of its max health.
 * It then lowers both its paralysis and poison build-up by the same amount, all between the UI
 * Cast and CastFinish. Any other action skips the whole effect, including the UI. VFX is spawned
 * inline here, and the enemy prefab is chosen when the source stands on the right.
 */
using Mortal.Core;
using NaughtyAttributes;
using System.Collections;
using System.Linq;
using UnityEngine;

namespace Mortal.Combat
{
    // 自療系
    [CreateAssetMenu(menuName = "Mortal/決鬥/狀態效果/特殊/氣力系/醫術", fileName = "S_018")]
    public class S_018 : CombatStateEffectUnitScriptable
    {
        [SerializeField, Label("恢復百分比"), MinValue(0), MaxValue(1)]
        private float _healthRate;

        [SerializeField, Label("累積值恢復")]
        private int _weaponValue;

        [SerializeField, Label("特效")]
        private CombatVFXItem _vfxItem;

        public override IEnumerator ApplyAfterResult(CombatStateEffectParameter param)
        {
            CombatActionController source = param.Source;

            if (source.CurrentActionResult.Action == CombatActionType.備揍)
            {
                yield return param.UI.Cast();

                // 血量恢復 - 依最大血量百分比
                int health = Mathf.CeilToInt(source.Stat.MaxHealthValue * _healthRate);

                // 特效
                if (_vfxItem.Prefab != null)
                {
                    Vector3 anchoredPosition = param.Source.Character.GetVFXPosition(_vfxItem.Position);
                    // Relative placement is used only for a left-side source, even when the item
                    // requests it.
                    bool relative = _vfxItem.Relative && !param.Source.Character.RightPosition;
                    GameObject vfxPrefab = param.Source.Character.RightPosition ? _vfxItem.EnemyPrefab : _vfxItem.Prefab;
                    param.CombatManager.CreateVFX(vfxPrefab, anchoredPosition, relative);
                    SoundManager.Instance.PlaySound(_vfxItem.Sound.Key);
                    // The wait lasts the VFX duration, so the heal numbers appear after the effect
                    // finishes.
                    yield return new WaitForSeconds(_vfxItem.Duration);
                }

                // A zero rate yields 0, which skips both the health display and the health change.
                if (health > 0)
                {
                    yield return param.CombatManager.DisplayHealth(health, source);
                    yield return source.ModifyHealth(health);
                }

                // 移除麻痺與中毒累積值
                int weaponValue = _weaponValue * -1;
                // Both build-up changes are started on the manager before either is awaited, so
                // they run concurrently rather than one after the other.
                Coroutine modifyParalyzed = param.CombatManager.StartCoroutine(source.ModifyParalyzedValue(weaponValue));
                Coroutine modifyPoison = param.CombatManager.StartCoroutine(source.ModifyPoisonValue(weaponValue));
                yield return modifyParalyzed;
                yield return modifyPoison;

                yield return param.UI.CastFinish();
            }
        }
    }
}
