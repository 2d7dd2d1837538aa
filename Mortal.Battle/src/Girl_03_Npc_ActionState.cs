/*
 * Entered after every move. It plays idle, allows leaving at once and rolls a new move, so each
 * entry picks afresh.
 */
using UnityEngine;

namespace Mortal.Battle
{
    /// <summary>
    /// ActionState：依權重選下一個招式
    /// </summary>
    public class Girl_03_Npc_ActionState : State
    {
        private readonly NpcCharacter _character;
        private readonly Girl_03_Npc _npc;

        public Girl_03_Npc_ActionState(NpcCharacter character, Girl_03_Npc npc)
        {
            _character = character;
            _npc = npc;
        }

        public override void OnEnter()
        {
            CanTransition = true;
            _character.Character.Animation.TriggerIdle();
            _npc.SelectNextAction();
        }
    }
}
