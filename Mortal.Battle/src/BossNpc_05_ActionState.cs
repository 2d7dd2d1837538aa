/*
 * Acts as the decision point between attacks. On entry it allows transitions, returns the
 * animation to idle, draws a fresh random value and searches for targets within the lock distance.
 */
using UnityEngine;

namespace Mortal.Battle
{
    public class BossNpc_05_ActionState : State
    {
        private readonly NpcCharacter    _character;
        private BossNpc_05        _npc;

        public BossNpc_05_ActionState(NpcCharacter character, BossNpc_05 npc) { _character = character; _npc = npc; }

        public override void OnEnter()
        {
            CanTransition = true;

            _character.Character.Animation.TriggerIdle();

            _npc.SetActionRandomValue();

            _character.SearchTarget.Search(_npc.CheckDistance_2);
        }
    }
}
