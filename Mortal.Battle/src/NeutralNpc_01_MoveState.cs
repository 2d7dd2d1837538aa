using UnityEngine;

namespace Mortal.Battle
{
    /// <summary>
    /// Wanders in a random ground direction. On enter it chooses dash or run from the second roll,
    /// picks a direction and stamps the dodge time that `FinishMove` measures. `OnUpdate` moves
    /// every frame. `OnExit` undoes the speed boost and the animation flag.
    /// </summary>
    public class NeutralNpc_01_MoveState : State
    {
        private readonly NpcCharacter _character;
        private NeutralNpc_01 _npc;

        private Vector3 _direction;

        private int _originLayer;

        public NeutralNpc_01_MoveState(NpcCharacter character, NeutralNpc_01 npc)
        {
            _character = character;
            _npc = npc;
        }

        public override void OnEnter()
        {
            CanTransition = true;

            _originLayer = _character.gameObject.layer;

            // Dash is chosen when the roll exceeds `UseDashAction`: with 0.5, a roll of 0.8 dashes
            // and 0.3 runs. `OnExit` repeats this test to clear the matching flag, which holds
            // because only the action state rerolls.
            if (_npc.UseDashAction < _npc.ActionRandomValue_2)
            {
                _character.Character.Movement.SpeedMultiplier.SetIncrement(_npc.DashMoveSpeed);
                _character.Character.Animation.SetDash(true);
            }
            else
            {
                _character.Character.Animation.SetRun(true);
            }

            // `insideUnitCircle` is a point inside the circle, not a unit vector, so its length
            // lies between 0 and 1.
            var circle = Random.insideUnitCircle;

            _direction = new Vector3(circle.x, 0f, circle.y);

            _character.ResetCurrentDodgeTime();
        }

        public override void OnUpdate()
        {
            _character.Character.Movement.Move(_direction, true);
        }

        public override void OnExit()
        {
            _character.Character.Movement.SpeedMultiplier.ResetIncrement();
            _character.gameObject.layer = _originLayer;

            if (_npc.UseDashAction < _npc.ActionRandomValue_2)
            {
                _character.Character.Animation.SetDash(false);
            }
            else
            {
                _character.Character.Animation.SetRun(false);
            }
        }
    }
}
