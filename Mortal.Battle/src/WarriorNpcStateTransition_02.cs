/*
 * Supplies the second warrior's own transition check, which ends its dash attack on elapsed time.
 */
using UnityEngine;

namespace Mortal.Battle
{
    public class WarriorNpcStateTransition_02
    {
        #region property
        #endregion

        #region field
        private NpcCharacter _character;

        private readonly WarriorNpc_02 _npc;
        #endregion

        #region constructor
        public WarriorNpcStateTransition_02(NpcCharacter character, WarriorNpc_02 npc)
        {
            _character = character;
            _npc = npc;
        }
        #endregion

        #region public method
        /// <summary>
        /// Becomes true once more than MaxDashAttackTime seconds have passed since
        /// CurrentDodgeTime; with 1.5 and a stamp at 10.0, it turns true after 11.5.
        /// </summary>
        public bool FinishDashAttack()
        {
            return Time.time - _character.CurrentDodgeTime > _npc.MaxDashAttackTime;
        }
        #endregion

        #region private method
        #endregion
    }
}
