/*
 * Flee state. On entry it marks the NPC busy and, if a target exists, caches its CharacterHealth,
 * turns toward the target and calls Flee, which only fires the second animation trigger.
 */
namespace Mortal.Battle
{
    /// <summary>
    /// Boss-4-逃跑狀態
    /// </summary>
    public class BossNpc_04_FleeState : State
    {
        private readonly NpcCharacter _character;
        private BossNpc_04 _npc;
        private CharacterHealth _targetHealth;
        private int _originLayer;

        public BossNpc_04_FleeState(NpcCharacter character, BossNpc_04 npc)
        {
            _character = character;
            _npc = npc;
        }
    
        public override void OnEnter()
        {
            // Set before the target check, so FinishAction waits here until ActionProcessing is
            // cleared, even without a target.
            _character.ActionProcessing = true;
            if (_character.CurrentTarget != null)
            {
                _targetHealth = _character.CurrentTarget.GetComponent<CharacterHealth>();
                _character.TowardTarget();
                _npc.Flee();
            }
        }
    }
}
