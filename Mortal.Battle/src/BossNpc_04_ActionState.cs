/*
 * Opens each decision cycle. On entry it allows transitions, returns the boss to idle, and rolls a
 * new ActionRandomValue, so that either the melee branch or the flee branch is taken next.
 */
using UnityEngine;

namespace Mortal.Battle
{
    /// <summary>
    /// Boss NPC_04 行動狀態
    /// </summary>
    public class BossNpc_04_ActionState : State
    {
        private readonly NpcCharacter _character;

        private BossNpc_04 _npc;

        public BossNpc_04_ActionState(NpcCharacter character, BossNpc_04 npc)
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
