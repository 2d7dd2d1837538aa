/*
 * Decides when the fake-dying NPC enters fake death. It compares the character's current health
 * fraction with the NPC's threshold.
 */
namespace Mortal.Battle
{
    /// <summary>
    /// 丐幫戰士Npc狀態轉換類
    /// </summary>
    public class BeggarWarriorNpcStateTransition
    {
        /// <summary>
        /// 戰士Npc
        /// </summary>
        private readonly BeggarWarriorNpc _npc;

        /// <summary>
        /// NpcCharacter類
        /// </summary>
        private NpcCharacter _character;

        public BeggarWarriorNpcStateTransition(NpcCharacter character, BeggarWarriorNpc npc)
        {
            _character = character;
            _npc = npc;
        }

        /// <summary>
        /// 施放假死
        /// </summary>
        /// <returns>成立回傳true</returns>
        public bool CastFakeDie()
        {
            float healthPct = _character.Character.Health.CurrentHealthPct;
            // Example: alive, not yet triggered, health 0.4 and threshold 0.5 gives true. This
            // check only reads AlreadyTriggerFakeDie and never sets it.
            return !_character.Character.IsDead && !_npc.AlreadyTriggerFakeDie && healthPct <= _npc.FakeDieHealthPct;
        }
    }
}
