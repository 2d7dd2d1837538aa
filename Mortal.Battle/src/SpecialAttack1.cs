/*
 * Runs the base skill start and then, when a PlayerCharacter exists, sets its
 * TriggerSpecialAttack1 flag. The accessibility runtime's realtime player-damage scope opens first
 * and closes in finally, even if the body throws.
 */
using System.Collections;
using UnityEngine;

namespace Mortal.Battle
{
  public class SpecialAttack1 : BattleSkillController
  {
    public override IEnumerator Init(Vector3 direction)
    {
      LegendOfMortalAccessibilityMod.AccessibilityRuntime.BeginRealtimePlayerDamageIfOwned(this);

      try
      {
        yield return base.Init(direction);

        // 判定生成
        PlayerCharacter player = FindObjectOfType<PlayerCharacter>();

        if (player != null)
        {
          player.TriggerSpecialAttack1 = true;
        }
      }
      finally
      {
        LegendOfMortalAccessibilityMod.AccessibilityRuntime.EndRealtimePlayerDamageIfOwned(this);
      }
    }
  }
}
