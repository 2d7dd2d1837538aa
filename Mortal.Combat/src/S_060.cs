/*
 * Before each action, on a rate roll, removes up to _count support effects at random from the
 * chosen side, which defaults to the enemy. Cast UI and the effect play once for the batch, and
 * each removed support can be shaken in the UI before it is removed and logged.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(menuName = "Mortal/決鬥/狀態效果/特殊/其他/每回合隨機移除支援", fileName = "S_060")]
    public class S_060 : CombatStateEffectUnitScriptable
    {
        /// <summary>
        /// 移除對象
        /// </summary>
        [SerializeField][Label("移除對象")] CombatCharacterType _castType = CombatCharacterType.敵方;

        /// <summary>
        /// 機率
        /// </summary>
        [SerializeField][Label("發動機率")][MinValue(0)][MaxValue(1)] float _rate = 1f;

        /// <summary>
        /// 移除數量
        /// </summary>
        [SerializeField][Label("移除數量")][MinValue(1)] int _count = 1;
        [SerializeField][Label("特效")] CombatVFXItem _vfxItem;

        /// <summary>
        /// 移除前晃動支援圖示
        /// </summary>
        [SerializeField][Label("移除前晃動支援圖示")] bool _punchSupportUI = true;


        public override IEnumerator ApplyBeforeAction(CombatStateEffectParameter param)
        {
            CombatActionController controller = GetController(_castType, param);
            // This effect is excluded so that it never removes itself when it appears in that
            // side's support list.
            List<CombatStateEffect> supportList = controller.GetSupportEffectList()
                .Where(x => x != param.Effect)
                .ToList();

            // Checked before the rate roll, so no roll is spent when nothing can be removed.
            if (supportList.Count == 0)
            {
                yield break;
            }

            if (Random.value > _rate)
            {
                yield break;
            }

            // OrderBy computes each key once, so this is a shuffle. Take returns fewer than _count
            // when the list is shorter: 2 supports with a count of 3 removes both. ToList fixes
            // the selection before removals begin.
            var removeList = supportList
                .OrderBy(x => Random.value) //用隨機值排序
                .Take(_count)               //取要移除的數量
                .ToList();

            yield return param.UI.Cast();
            yield return HandleVfxItem(param.Source, _vfxItem, param);

            foreach (var effect in removeList)
            {
                if (_punchSupportUI && effect.UI != null)
                {
                    yield return effect.UI.Punch();
                }

                // Each support is removed by its key, one at a time, after its optional punch.
                yield return controller.InstantlyRemoveEffectByKey(effect.Key, true);
                param.CombatManager.AddGameLog($"{controller.CharacterName}的支援{effect.Key}被移除");
            }

            yield return param.UI.CastFinish();
        }
    }
}
