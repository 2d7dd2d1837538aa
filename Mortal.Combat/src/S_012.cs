/*
 * Before each action, reads the source's stamina level and, when it is above 0, adds a state
 * effect whose key joins _prefx and the level.
 */
using System.Collections;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(
 menuName = "Mortal/決鬥/狀態效果/特殊/其他/地軸鎖天關",
 fileName = "S_012")]
    public class S_012 : CombatStateEffectUnitScriptable
    {
        [SerializeField, Label("化境")]
        private string _prefx = "";
        [SerializeField, Label("最高等級")]
        private int _maxLevel = 3;
        public override IEnumerator ApplyBeforeAction(CombatStateEffectParameter param)
        {
            CombatActionController source = param.Source;
            int level = source.GetStaminaLevel();
            if (level > 0)
            {
                // Levels above _maxLevel are capped, so with the default of 3 a level of 5 adds
                // the level-3 key.
                level = Mathf.Clamp(level, 1, _maxLevel);
                string key = string.Format("{0}_{1}", _prefx, level);
                yield return source.AddStateEffect(key);
            }
        }
    }
}
