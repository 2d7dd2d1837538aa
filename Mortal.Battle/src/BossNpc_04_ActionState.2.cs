/*
 * On entry, returns the boss to a decision point: transitions are allowed again, the animation
 * goes idle, effects stop and a new action random value is rolled.
 */
namespace Mortal.Battle
{
    public class BossNpc_04_ActionState : State
    {
        private readonly NpcCharacter _character;
        private BossNpc_04 _npc;

        public BossNpc_04_ActionState(NpcCharacter character, BossNpc_04 npc)
        {
            _character = character;
            _npc = npc;
        }

        public override void OnEnter()
        {
            // 初始時和衝刺後可轉移狀態
            CanTransition = true;
            _character.Character.Animation.TriggerIdle();
            _npc.StopVFX();
            _npc.SetActionRandomValue();
        }
    }
}
