/*
 * After the holder is attacked, plays the configured sound and waits a tenth of a second; it
 * changes no stats.
 */
using System.Collections;
using Mortal.Core;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(
    menuName = "Mortal/決鬥/狀態效果/特殊/其他/丟銅錢音效(無效果)",
    fileName = "S_ThrowCoin_Nothing")]
    public class S_001 : CombatStateEffectUnitScriptable
    {
        [SerializeField]
        private SoundData _soundData;      
        public override IEnumerator TriggerAfterAttacked(CombatStateEffectParameter param)
        {
            SoundManager.Instance.PlaySound(_soundData.Key);
            // The short wait puts a gap between this sound and the next step of the coroutine
            // chain.
            yield return new WaitForSeconds(0.1f);
        }
    }
}
