/*
 * Moves a character through a CharacterController at a speed scaled by a stat multiplier. Each
 * call applies a gravity offset and turns the sprite toward the horizontal direction. CurrentSpeed
 * combines the base or overridden speed with the multiplier and can cancel time scaling.
 * MoveCharacter applies that speed only while grounded. SetSpeed overrides the speed until
 * ResetSpeed restores the serialized base.
 */
using LegendOfMortalAccessibilityMod;
using Mortal.Core;
using UnityEngine;

namespace Mortal.Battle {
    /// <summary>
    /// 負責角色移動
    /// </summary>
    public class CharacterMovement : MonoBehaviour {
        /// <summary>
        /// The base speed, copied into _currentSpeed in Awake and restored by ResetSpeed.
        /// </summary>
        [SerializeField]
        private float _originSpeed;

        /// <summary>
        /// 速度加成
        /// </summary>
        [SerializeField]
        private CharacterStatMultiplier _speedMultiplier;

        [SerializeField]
        private CharacterController _characterController;

        [SerializeField]
        private CharacterAnimation _characterAnimation;

        /// <summary>
        /// 群組動畫接龍
        /// </summary>
        [SerializeField]
        private bool _slowMotion = true;

        [SerializeField]
        private float _gravity = 20.0f;

        /// <summary>
        /// 當前速度
        /// </summary>
        private float _currentSpeed;

        public float CurrentSpeed
        {
            get
            {
                // 加成速度
                float newSpeed = _currentSpeed * _speedMultiplier.Rate;

                // 動畫接龍
                float moveValue = _slowMotion || Time.timeScale <= 0f
                    ? newSpeed
                    : newSpeed / Time.timeScale;

                // Speed 2 with a rate of 1.5 gives 3. With _slowMotion off and timeScale 0.5 it
                // becomes 6, so after Move multiplies by the scaled deltaTime, the distance per
                // real second stays the same. A timeScale of 0 skips the division, and negative
                // results become 0.
                return moveValue > 0 ? moveValue : 0;
            }
        }

        public CharacterStatMultiplier SpeedMultiplier {
            get
            {
                return _speedMultiplier;
            }
        }

        private void Awake()
        {
            // Any SetSpeed call replaces this value until ResetSpeed.
            _currentSpeed = _originSpeed;
        }

        private void OnEnable()
        {
            // Runs on every enable and resets the increment and decrement to their defaults.
            _speedMultiplier.Init();
        }

        #region Public Method

        /// <summary>
        /// 移動角色
        /// </summary>
        /// <param name="direction"></param>
        /// <param name="flip">翻轉
        /// true   依照方向翻轉
        /// false  固定
        /// </param>
        public CollisionFlags Move(Vector3 direction, bool flip = true) {
            return MoveCharacter(direction, flip);
        }

        /// <summary>
        /// 更改速度
        /// </summary>
        /// <param name="speed"></param>
        public void SetSpeed(float speed)
        {
            _currentSpeed = speed;
        }

        public void ResetSpeed()
        {
            _currentSpeed = _originSpeed;
        }
        #endregion

        #region Private Method

        /// <summary>
        /// 移動角色
        /// </summary>
        /// <param name="direction"></param>
        /// <param name="flip"></param>
        private CollisionFlags MoveCharacter(Vector3 direction, bool flip = true) {

            // Scaling happens on this copy, so Flip still sees the unscaled direction.x.
            Vector3 vec = new Vector3(direction.x, direction.y, direction.z);

            // Airborne moves use the raw direction, without the speed factor.
            if (_characterController.isGrounded)
            {
                vec *= CurrentSpeed;
            }

            float deltaTime = Time.deltaTime;
            // Gravity is a fixed offset per call, not an accumulated velocity. With gravity 20 and
            // deltaTime 0.02, y loses 0.4, and after the final deltaTime multiply the displacement
            // is -0.008.
            vec.y -= _gravity * deltaTime;

            // 翻轉
            if (flip) {
                Flip(direction.x);
            }

            // Returns the controller's collision flags so callers can tell what the move touched.
            return _characterController.Move(vec * deltaTime);
        }

        /// <summary>
        /// 翻轉
        /// </summary>
        /// <param name="x"></param>
        private void Flip(float x) {
            _characterAnimation.FlipX(x);
        }
        #endregion
    }
}
