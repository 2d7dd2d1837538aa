/*
 * Acts as the stone boss's decision point between actions. On entry it allows transitions, returns
 * the animation to idle and redraws both random values kept on the boss.
 */
using UnityEngine;

namespace Mortal.Battle
{
    public class StoneBossActionState : State
    {
        private readonly NpcCharacter _character;
        private StoneBossNpc         _npc;

        public StoneBossActionState(NpcCharacter character, StoneBossNpc npc) { _character = character; _npc = npc; }

        public override void OnEnter()
        {
            CanTransition = true;

            _character.Character.Animation.TriggerIdle();

            _npc.SetAttackRandomValue();

            _npc.SetActionRandomValue();
        }
    }
}
