/*
 * Holds the first warrior's NPC character and warrior component for warrior-specific transition
 * checks. It defines no checks, so the state machine relies on the shared transitions and its own
 * private conditions.
 */
using UnityEngine;

namespace Mortal.Battle
{
    public class WarriorNpcStateTransition_01
    {
        #region property
        #endregion

        #region field
        private NpcCharacter _character;

        private readonly WarriorNpc_01 _npc;
        #endregion

        #region constructor
        public WarriorNpcStateTransition_01(NpcCharacter character, WarriorNpc_01 npc)
        {
            _character = character;
            _npc = npc;
        }
        #endregion

        #region public method
        #endregion

        #region private method
        #endregion
    }
}
