/*
 * After a result, on a _rate roll, makes one dice roll and deals that damage to both target and
 * source. It then picks one random state effect from the list, if any, and adds it to both sides,
 * all between the cast UI calls.
 */
using System.Collections;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenuAttribute(menuName = "Mortal/決鬥/狀態效果/特殊/其他/隨機攻擊_敵我雙方傷害並附加狀態", fileName = "S_057")]
    public class S_057 : CombatStateEffectUnitScriptable
    {
        /// <summary>
        /// 機率
        /// </summary>
        [SerializeField][Label("發動機率")][MinValue(0)][MaxValue(1)] float _rate = 1f;

        /// <summary>
        /// 傷害
        /// </summary>
        [SerializeField][Label("傷害(敵我雙方共用)")] Core.DiceStatItem _damage;

        /// <summary>
        /// 附加狀態，多組隨機擇一
        /// </summary>
        [SerializeField][Label("附加狀態(多組隨機擇一)")] CombatStateEffectScriptable[] _stateEffects;

        [SerializeField][Label("特效")] CombatVFXItem _vfxItem;

        public override IEnumerator ApplyAfterResult(CombatStateEffectParameter param)
        {
            // The strict comparison means a rate of 1 always proceeds, while a rate of 0 proceeds
            // only if the roll is exactly 0.
            if (UnityEngine.Random.value > _rate)
            {
                yield break;
            }
            var source = param.Source;
            var target = param.Target;
            CombatManager combatManager = param.CombatManager;

            yield return param.UI.Cast();


            Core.DiceResult result = Core.DiceUtils.GetDiceResult(_damage.Dice, _damage.Sides);
            // One roll is shared: Base 3 with a dice result of 5 gives -8 to each side.
            var damage = (_damage.Base + result.Result) * -1;

            // Both effects play before any health change, then the target's health is shown and
            // changed before the source's.
            yield return HandleVfxItem(source, _vfxItem, param);
            yield return HandleVfxItem(target, _vfxItem, param);
            yield return combatManager.DisplayHealth(damage, target);
            yield return target.ModifyHealth(damage);
            yield return combatManager.DisplayHealth(damage, source);
            yield return source.ModifyHealth(damage);

            if (_stateEffects != null && _stateEffects.Length > 0)
            {
                // The int overload of Range excludes its maximum, so with 3 entries the index is
                // 0, 1 or 2, and the same key is given to both sides.
                int index = UnityEngine.Random.Range(0, _stateEffects.Length);
                var key = _stateEffects[index].Key;
                yield return source.AddStateEffect(key);
                yield return target.AddStateEffect(key);
            }

            yield return param.UI.CastFinish();
        }
    }
}
