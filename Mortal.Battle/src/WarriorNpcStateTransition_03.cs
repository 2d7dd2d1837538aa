/*
 * Holds the npc character and this warrior for transition checks; the constructor only stores the
 * two references and defines no conditions.
 */
using UnityEngine;
using Mortal.Core;

namespace Mortal.Battle
{
    public class WarriorNpcStateTransition_03
    {
        private NpcCharacter _character;

        private readonly WarriorNpc_03 _npc;

        public WarriorNpcStateTransition_03(NpcCharacter character, WarriorNpc_03 npc)
        {
            _character = character;
            _npc = npc;
        }
    }
}
