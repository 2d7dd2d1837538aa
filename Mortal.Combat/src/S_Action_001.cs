/*
 * When the source's health percent is at or below the threshold after an attack, the source says
 * an opening line and plays its Again animation. It then restores a fraction of max health while
 * paralysis and poison are lowered at the same time, optionally drops its first support, and says
 * a closing line. Which line is spoken depends on the effect's remaining rounds. On Remove, each
 * configured state is added to its CastType side on a CastRate roll, unless that side already has
 * it.
 */
using System.Collections;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(menuName = "Mortal/決鬥/狀態效果/特殊/低血量觸發/自身補血重新進場", fileName = "S_Action_001")]
    public class S_Action_001 : CombatStateEffectUnitScriptable
    {

        /// <summary>
        /// 觸發的血量比例
        /// </summary>
        [SerializeField][Label("血量低於百分比")][MinValue(0)][MaxValue(100)] int _triggerHealthPct;

        /// <summary>
        /// 回復比例
        /// </summary>
        [SerializeField][Label("回復量")][MinValue(0)][MaxValue(1)] float _restoreRate;

        /// <summary>
        /// 是否移除支援
        /// </summary>
        [SerializeField][Label("移除支援")] bool _removeSupport;

        [SerializeField][Label("開始前對話")] string[] _beforeDialogs;

        [SerializeField][Label("結束後對話")] string[] _afterDialogs;

        [SerializeField][Label("移除後狀態效果")] CombatApplyStateItem[] _removeStateItem;


        public override bool CheckTriggerAfterAttacked(CombatStateEffectParameter param)
        {
            // Compares the source's own health percent with an int threshold between 0 and 100;
            // equality triggers.
            return param.Source.Stat.CurrentHealthPct <= _triggerHealthPct;
        }
        public override IEnumerator TriggerAfterAttacked(CombatStateEffectParameter param)
        {

            // Example: max health 500 with _restoreRate 0.4 restores 200.
            var restore = Mathf.RoundToInt(param.Source.Stat.MaxHealthValue * _restoreRate);
            var rounds = param.Effect.RemainRounds;
            CombatActionController source = param.Source;
            yield return param.UI.Cast();
            // GetDialog builds a localization key; when the localized text is null or empty, the
            // source says nothing.
            var beforeDialog = GetDialog(_beforeDialogs, rounds);
            var localized = param.CombatManager.GetLocalizeString(beforeDialog);
            if (!string.IsNullOrEmpty(localized))
            {
                yield return source.Say(localized);
            }
            yield return source.Character.Again();
            // Starting all three on the CombatManager runs them in parallel, and yielding each
            // Coroutine waits until all three are done.
            var healthCoroutine = param.CombatManager.StartCoroutine(source.ModifyHealth(restore));
            // Subtracting the full maximum lowers paralysis, and poison below, by that maximum.
            var paralyzed = param.CombatManager.StartCoroutine(source.ModifyParalyzedValue(-source.Stat.MaxParalyzedValue));
            var poison = param.CombatManager.StartCoroutine(source.ModifyPoisonValue(-source.Stat.MaxPoisonValue));
            yield return healthCoroutine;
            yield return paralyzed;
            yield return poison;

            if (_removeSupport)
            {
                // Only the first support is removed, and only if one exists.
                CombatStateEffect supportEffect = source.GetFirstSupportEffect();
                if (supportEffect != null)
                {
                    yield return source.InstantlyRemoveEffectByKey(supportEffect.Key, true);
                }
            }

            var afterDialog = GetDialog(_afterDialogs, rounds);
            var afterLocalized = param.CombatManager.GetLocalizeString(afterDialog);
            if (!string.IsNullOrEmpty(afterLocalized))
            {
                yield return source.Say(afterLocalized);
            }


            yield return param.UI.CastFinish();
        }

        public override IEnumerator Remove(CombatStateEffectParameter param)
        {
            foreach (var item in _removeStateItem)
            {
                CombatActionController controller = GetController(item.CastType, param);
                // The existence check avoids stacking a state the side already has, and each item
                // rolls its own CastRate.
                if (controller.ExistEffect(item.Effect.Key) == false && Random.value <= item.CastRate)
                {
                    yield return controller.AddStateEffect(item.Effect.Key);
                }
            }
        }

        /// <summary>
        /// Picks a dialog by counting from the end by the remaining rounds and prefixes it with the
        /// CombatTalking path; a null or empty array gives an empty string.
        /// </summary>
        private string GetDialog(string[] dialogs, int rounds)
        {
            if (dialogs == null || dialogs.Length == 0)
            {
                return "";
            }
            // Example: with 3 dialogs, 3 rounds selects index 0 and 1 round selects index 2. 5
            // rounds gives -2, which falls back to the first dialog.
            int index = dialogs.Length - rounds;
            string value = "";
            if (index < 0)
            {
                value = dialogs[0];
            }
            else
            {
                value = dialogs[index];
            }
            Debug.Log("key: " + value);
            return $"CombatTalking/{value}";
        }
    }
}
