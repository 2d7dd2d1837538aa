/*
 * Drives the Girl_03_Npc jump to a random landing point. `OnEnter` moves the body to the Dodge
 * layer, faces the landing point and starts the jump animation. `OnUpdate` waits until the npc
 * reports `IsAttackMoving`, then interpolates horizontally from the take-off position to the
 * landing point over the animation's move duration, moving through the `CharacterController`.
 * Movement stops once interpolation completes or the moving flag drops after take-off. `OnExit`
 * restores the layer and clears the flag.
 */
using UnityEngine;

namespace Mortal.Battle
{
    public class Girl_03_Npc_JumpState : State
    {
        private readonly NpcCharacter _character;
        private readonly Girl_03_Npc _npc;
        private readonly CharacterController _characterController;
        private Vector3 _startPosition;
        private Vector3 _landingPoint;
        private float _startTime;
        private float _airTime;
        private bool _isFlying;
        private bool _finished;
        /// <summary>
        /// Saved on enter so `OnExit` can restore the layer after the temporary Dodge layer.
        /// </summary>
        private int _originLayer;

        public Girl_03_Npc_JumpState(NpcCharacter character, Girl_03_Npc npc)
        {
            _character = character;
            _npc = npc;
            _characterController = character.GetComponent<CharacterController>();
        }

        public override void OnEnter()
        {
            CanTransition = false;
            _character.ActionProcessing = true;
            _npc.IsAttackMoving = false;
            _isFlying = false;
            _finished = false;

            _originLayer = _character.gameObject.layer;
            _character.gameObject.layer = LayersConfig.Dodge;

            _landingPoint = _npc.GetRandomJumpPoint();
            var dx = _landingPoint.x - _character.transform.position.x;
            // Facing is left unchanged when the landing point has no horizontal x offset.
            if (!Mathf.Approximately(dx, 0))
            {
                _character.Character.Animation.FlipX(dx);
            }

            _npc.Jump();
        }

        public override void OnUpdate()
        {
            if (_finished || _characterController == null)
            {
                return;
            }

            // Before take-off the state just waits; after take-off, a dropped flag means the
            // animation's movement part has ended.
            if (!_npc.IsAttackMoving)
            {
                // 動畫已播完：若已騰空，即視為落地完成並結束。
                if (_isFlying)
                    _finished = true;
                return;
            }

            // Runs on the first moving frame only, capturing start position, start time and air
            // time once per jump.
            if (!_isFlying)
            {
                _isFlying   = true;
                _startPosition  = _character.transform.position;
                _startTime  = Time.time;
                _airTime    = _npc.CurrentMoveDuration;
                // A zero or negative duration would make the division below meaningless, so the
                // fallback keeps the jump progressing.
                if (_airTime <= 0)
                {
                    // 找不到 CharacterMoveEnd 事件時用備用值，避免卡死
                    _airTime = _npc.JumpAirTimeFallback;
                    Debug.LogWarning($"{_character.name} 跳躍動畫找不到 CharacterMoveEnd 事件，滯空時間改用備用值 {_airTime} 秒");
                }
            }

            // Example: `_airTime` 0.8 s and 0.4 s after take-off gives t = 0.5, halfway. The clamp
            // holds any later frame at the landing point.
            var t     = Mathf.Clamp01((Time.time - _startTime) / _airTime);
            var target = Vector3.Lerp(_startPosition, _landingPoint, t);

            // 相對移動：不卡地面或其他物件。
            var current   = _character.transform.position;
            // Only x and z are driven. Moving by the gap to the curve point, rather than setting
            // the position, lets the controller's collisions stop the body; the next frame aims at
            // the curve again.
            var delta     = new Vector3(target.x - current.x, 0, target.z - current.z);
            _characterController.Move(delta);

            if (t >= 1f)
                _finished = true;
        }

        public override void OnExit()
        {
            _character.gameObject.layer = _originLayer;
            // Cleared so the next state does not see a stale moving flag.
            _npc.IsAttackMoving = false;
        }
    }
}
