/*
 * On entry, marks the NPC busy. If a target exists, it also caches the target's CharacterHealth,
 * turns toward it and starts the strike animation. FinishAction keeps the machine here until
 * ActionProcessing is cleared.
 */
namespace Mortal.Battle
{
    /// <summary>
    /// Boss-4-攻擊狀態
    /// </summary>
    public class BossNpc_04_AttackState : State
    {
        private readonly NpcCharacter _character;
        private BossNpc_04 _npc;
        private CharacterHealth _targetHealth;

        public BossNpc_04_AttackState(NpcCharacter character, BossNpc_04 npc)
        {
            _character = character;
            _npc = npc;
        }
    
        public override void OnEnter()
        {
            // Set before the target check, so it is true on entry whether or not an attack starts.
            _character.ActionProcessing = true;
            if (_character.CurrentTarget != null)
            {
                _targetHealth = _character.CurrentTarget.GetComponent<CharacterHealth>();
                _character.TowardTarget();
                _npc.Attack();
            }
        }
    }
}
