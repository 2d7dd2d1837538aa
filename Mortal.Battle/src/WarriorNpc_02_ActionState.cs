/*
 * Idle pause between the second warrior's moves. Entering plays idle, allows transitions and
 * re-rolls ActionRandomValue, so each pass chooses between a plain attack and a dash attack
 * afresh.
 */
using UnityEngine;

namespace Mortal.Battle
{
    public class WarriorNpc_02_ActionState : State
    {
        #region property
        #endregion

        #region field
        private readonly NpcCharacter _character;
        private WarriorNpc_02 _npc;
        
        #endregion

        #region constructor
        public WarriorNpc_02_ActionState(NpcCharacter character, WarriorNpc_02 npc)
        {
            _character = character;
            _npc = npc;
        }
        #endregion

        #region public method
        #endregion

        #region override method
        public override void OnEnter()
        {
            CanTransition = true;
            _character.Character.Animation.TriggerIdle();
            _npc.SetActionRandomValue();
        }
        #endregion

        #region private method
        #endregion
    }
}
