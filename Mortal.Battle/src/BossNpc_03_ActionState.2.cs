/*
 * Hub state the boss returns to between moves. Entering it sets CanTransition, plays idle, calls
 * StopVFX and rerolls the value that CheckAction1 and CheckAction2 read to pick the next move.
 */
namespace Mortal.Battle
{
    /// <summary>
    /// Boss-3-行動狀態
    /// </summary>
    public class BossNpc_03_ActionState : State
    {
        private readonly NpcCharacter _character;
        private BossNpc_03 _npc;
    
        public BossNpc_03_ActionState(NpcCharacter character, BossNpc_03 npc)
        {
            _character = character;
            _npc = npc;
        }
    
        public override void OnEnter()
        {
            CanTransition = true;
            _character.Character.Animation.TriggerIdle();
            _npc.StopVFX();
            _npc.SetActionRandomValue();
        }
    }
}
