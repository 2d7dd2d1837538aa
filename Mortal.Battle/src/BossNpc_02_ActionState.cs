/*
 * Idle state the boss returns to between moves: it allows transitions, plays idle, stops the
 * fishing ground marker and rolls the value that CheckAction1 and CheckAction2 split on.
 */
namespace Mortal.Battle
{
    /// <summary>
    /// 行動狀態
    /// </summary>
    public class BossNpc_02_ActionState : State
    {
        private readonly NpcCharacter _character;
        private BossNpc_02 _npc;

        public BossNpc_02_ActionState(NpcCharacter character, BossNpc_02 npc)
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
