using UnityEngine;

namespace Mortal.Battle
{
    /// <summary>
    /// Idle decision point: entering plays idle and rerolls both random values, which the
    /// transition predicates and the move state read. `CanTransition` lets the machine leave as
    /// soon as a condition holds.
    /// </summary>
    public class NeutralNpc_01_ActionState : State
    {
        private readonly NpcCharacter _character;
        private NeutralNpc_01 _npc;

        public NeutralNpc_01_ActionState(NpcCharacter character, NeutralNpc_01 npc)
        {
            _character = character;
            _npc = npc;
        }

        public override void OnEnter()
        {
            CanTransition = true;

            _character.Character.Animation.TriggerIdle();
            _npc.SetActionRandomValue_1();
            _npc.SetActionRandomValue_2();
        }
    }
}
