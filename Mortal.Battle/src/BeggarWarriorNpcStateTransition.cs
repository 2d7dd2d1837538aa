/*
 * Holds the warrior-specific condition that the state machine uses to enter fake death.
 */
namespace Mortal.Battle
{
    public class BeggarWarriorNpcStateTransition
    {
        private NpcCharacter _character;
        private readonly BeggarWarriorNpc _npc;
        public BeggarWarriorNpcStateTransition(NpcCharacter character, BeggarWarriorNpc npc)
        {
            _character = character;
            _npc = npc;
        }

        /// <summary>
        /// 是否裝死迷惑玩家
        /// </summary>
        /// <returns></returns>
        public bool CastFakeDie()
        {
            // True only for a living NPC that has not faked death yet and is at or below its
            // threshold: health 0.4 with a threshold of 0.5 passes, while 0.6 does not.
            float healthPct = _character.Character.Health.CurrentHealthPct;
            return !_character.Character.IsDead
                && !_npc.AlreadyTriggerFakeDie
                && healthPct <= _npc.FakeDieHealthPct;
        }
    }
}
