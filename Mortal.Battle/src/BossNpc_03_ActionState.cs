/*
 * Opens each decision cycle. On entry it allows transitions, returns the boss to idle, and rolls a
 * new ActionRandomValue, so that exactly one of CheckAction1 or CheckAction2 chooses the next
 * branch.
 */
using UnityEngine;

namespace Mortal.Battle
{
    /// <summary>
    /// Boss NPC_03 行動狀態
    /// </summary>
    public class BossNpc_03_ActionState : State
    {
        private readonly NpcCharacter _character;

        private BossNpc_03 _npc;

        public BossNpc_03_ActionState(NpcCharacter character, BossNpc_03 npc)
        {
            _character = character;
            _npc = npc;
        }

        public override void OnEnter()
        {
            CanTransition = true;
            _character.Character.Animation.TriggerIdle();
            _npc.StopVFX();
            _npc.SetActionRandomValue();
        }

    }
}
