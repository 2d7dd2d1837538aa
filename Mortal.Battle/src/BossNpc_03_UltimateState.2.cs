/*
 * Fan-attack state. On entry it marks the NPC busy and, if a target exists, caches its
 * CharacterHealth, turns toward it and calls Attack2. The fan's damage comes later, from the
 * OnAttack2 animation event.
 */
namespace Mortal.Battle
{
    /// <summary>
    /// Boss-3 絕招狀態
    /// </summary>
    public class BossNpc_03_UltimateState : State
    {
        private readonly NpcCharacter _character;
        private BossNpc_03 _npc;
        private CharacterHealth _targetHealth;
        private int _originLayer;

        public BossNpc_03_UltimateState(NpcCharacter character, BossNpc_03 npc)
        {
            _character = character;
            _npc = npc;
        }
    
        public override void OnEnter()
        {
            // Set before the target check, so the state counts as busy on entry even without a
            // target.
            _character.ActionProcessing = true;
            if (_character.CurrentTarget != null)
            {
                _targetHealth = _character.CurrentTarget.GetComponent<CharacterHealth>();
                _character.TowardTarget();
                _npc.Attack2();
            }
        }
    }
}
