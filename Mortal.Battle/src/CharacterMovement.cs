/*
 * Moves a character through its CharacterController at a base speed scaled by a stat multiplier.
 * Each move adds a gravity term and can flip the sprite to face the horizontal input. SetSpeed and
 * ResetSpeed change only the base speed.
 */
using UnityEngine;

namespace Mortal.Battle
{
    public class CharacterMovement : MonoBehaviour
    {
        [SerializeField]
        private float _originSpeed;
        [SerializeField]
        private CharacterStatMultiplier _speedMultiplier;

        [SerializeField]
        private bool _slowMotion = true;
        [SerializeField]
        private float _gravity = 20f;

        [SerializeField]
        private CharacterController _characterController;
        [SerializeField]
        private CharacterAnimation _characterAnimation;

        private float _currentSpeed;

        public float CurrentSpeed
        {
            get
            {
                var speed = _currentSpeed * _speedMultiplier.Rate;
                // With slow motion off, speed is divided by the time scale so that scaled
                // deltaTime covers the same distance: at a time scale of 0.5, a speed of 4 becomes
                // 8. A zero time scale skips the division.
                var speed2 = _slowMotion || Time.timeScale <= 0f ? speed : speed / Time.timeScale;
                return Mathf.Max(speed2, 0f);
            }
        }
        public CharacterStatMultiplier SpeedMultiplier { get => _speedMultiplier; }

        private void Awake()
        {
            _currentSpeed = _originSpeed;
        }

        private void OnEnable()
        {
            _speedMultiplier.Init();
        }

        public CollisionFlags Move(Vector3 direction, bool flip = true)
        {
            return MoveCharacter(direction, flip);
        }

        public void SetSpeed(float speed)
        {
            _currentSpeed = speed;
        }

        public void ResetSpeed()
        {
            _currentSpeed = _originSpeed;
        }

        private CollisionFlags MoveCharacter(Vector3 direction, bool flip = true)
        {
            var modifyDirection = new Vector3(direction.x, direction.y, direction.z);
            // Speed applies only on the ground; in the air, the raw direction is used unscaled.
            if (_characterController.isGrounded) modifyDirection *= CurrentSpeed;
            var delta = Time.deltaTime;
            // Gravity is subtracted afresh on each call rather than built up as a velocity.
            modifyDirection.y -= _gravity * delta;
            // Facing follows the unscaled horizontal input.
            if (flip) Flip(direction.x);
            return _characterController.Move(modifyDirection * delta);
        }

        private void Flip(float x)
        {
            _characterAnimation.FlipX(x);
        }
    }
}
