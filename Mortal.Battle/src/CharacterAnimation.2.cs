/*
 * Drives a sprite character's Animator states, color tint, hit flash, facing and shake. Every
 * state change goes through ChangeAnimationState, which plays a named Animator state directly and
 * refuses repeats and any change once Die has played. SetFlashColor starts a flash whose alpha
 * Update fades toward zero. SetColor writes a lasting tint into the renderer's property block. A
 * shake coroutine jitters the root transform every frame until StopShake, which also runs on
 * destroy.
 */
using System.Collections;
using UnityEngine;

namespace Mortal.Battle {

    public class CharacterAnimation : MonoBehaviour {
        /// <summary>
        /// Kept between 0 and 1, it scales the value passed to SetRunMultiplier.
        /// </summary>
        [SerializeField]
        [Range(0f, 1f)]
        private float _runMultipleRatio = 1.0f;

        [SerializeField] private SpriteRenderer _spriteRenderer;
        [SerializeField] private Transform _root;

        /// <summary>
        /// These strings go straight to Animator.Play, so they must match the Animator state names
        /// exactly.
        /// </summary>
        private const string IDLE_STATE      = "Idle";
        private const string DASH_STATE      = "Dash";
        private const string RUN_STATE       = "Run";
        private const string ATTACK1_STATE   = "Attack1";
        private const string ATTACK2_STATE   = "Attack2";
        private const string ATTACK3_STATE   = "Attack3";
        private const string ATTACK4_STATE   = "Attack4";
        private const string SHIELD_STATE    = "Shield";
        private const string BLOCK_STATE     = "Block";
        private const string DIE_STATE       = "Die";
        private const string HURT_STATE      = "Hurt";
        private const string STUN_STATE      = "Stun";
        private const string FLEE_STATE      = "Flee";
        private const string TALK_STATE      = "Talk";
        private const string FAKE_DIE_STATE  = "FakeDie";

        /// <summary>
        /// The ids are hashed once here, so per-frame calls avoid string lookups.
        /// </summary>
        private readonly int _color = Shader.PropertyToID("_Color");
        private readonly int _addColor = Shader.PropertyToID("_AddColor");
        private readonly int _dashDuration = Animator.StringToHash("DashDuration");
        private readonly int _runMultiplier = Animator.StringToHash("RunMultiplier");
        private readonly int _stunDuration = Animator.StringToHash("StunDuration");
        private readonly int _actionSpeed = Animator.StringToHash("ActionSpeed");

        /// <summary>
        /// The flash loses this much alpha per second, so a full-alpha flash clears in about 1/6
        /// second.
        /// </summary>
        private float _flashSpeed = 6f;

        /// <summary>
        /// Empty means no state has played yet, so the first call always plays.
        /// </summary>
        private string _currentAnimState = "";
        private MaterialPropertyBlock _propertyBlock;
        private Animator _animator;
        private Coroutine _shakeCoroutine;
        private Color _flashColor;

        public float RootScaleX
        {
            get
            {
                return _root.localScale.x;
            }
        }

        #region MonoBehaviour

        private void Awake() {
            _animator = GetComponent<Animator>();
            _propertyBlock = new MaterialPropertyBlock();
            // An alpha of 0 means no flash is active until SetFlashColor is called.
            _flashColor = new Color(1f, 0f, 0f, 0f);
        }

        private void Update() {
            // Runs only while a flash is fading. The renderer's block is reloaded first so that
            // values written by SetColor survive. Alpha then falls by 6 × deltaTime and is clamped
            // at 0, so 1 becomes 0.9 after a 1/60 s frame.
            if (_flashColor.a > 0) {
                _spriteRenderer.GetPropertyBlock(_propertyBlock);
                _flashColor.a = Mathf.Clamp01(_flashColor.a - _flashSpeed * Time.deltaTime);
                _propertyBlock.SetColor(_addColor, _flashColor);
                _spriteRenderer.SetPropertyBlock(_propertyBlock);
            }
        }

        private void OnDestroy() {
            StopShake();
        }

        #endregion

        #region Public Method

        public void TriggerDash(float duration) {
            // The Animator receives the reciprocal of the duration: 0.5 s gives 2, and a duration
            // of 0 gives infinity.
            _animator.SetFloat(_dashDuration, 1 / duration);
            ChangeAnimationState(DASH_STATE);
        }

        public void TriggerIdle()
        {
            ChangeAnimationState(IDLE_STATE);
        }

        public void TriggerTalk()
        {
            ChangeAnimationState(TALK_STATE);
        }

        public void TriggerFakeDie()
        {
            ChangeAnimationState(FAKE_DIE_STATE);
        }

        /// <summary>
        /// Passing false switches to Idle.
        /// </summary>
        public void SetRun(bool value) {
            if (value) {
                ChangeAnimationState(RUN_STATE);
            }
            else {
                ChangeAnimationState(IDLE_STATE);
            }
        }

        public void SetDash(bool value) {
            if (value) {
                ChangeAnimationState(DASH_STATE);
            }
            else {
                ChangeAnimationState(IDLE_STATE);
            }
        }

        /// <summary>
        /// 設定動作速度
        /// </summary>
        /// <param name="speed"></param>
        public void SetActionSpeed(float speed)
        {
            _animator.SetFloat(_actionSpeed, speed);
        }

        /// <summary>
        /// 設定影響跑速的倍數
        /// </summary>
        /// <param name="speed"></param>
        public void SetRunMultiplier(float speed)
        {
            // For example, speed 2 with a ratio of 0.5 sends 1 to the Animator.
            float value = speed * _runMultipleRatio;
            _animator.SetFloat(_runMultiplier, value);
        }

        /// <summary>
        /// 受傷
        /// </summary>
        public void TriggerHurt() {
            ChangeAnimationState(HURT_STATE);
        }

        public void TriggerAttack1() {
            ChangeAnimationState(ATTACK1_STATE);
        }

        public void TriggerAttack2() {
            ChangeAnimationState(ATTACK2_STATE);
        }

        public void TriggerAttack3() {
            ChangeAnimationState(ATTACK3_STATE);
        }

        public void TriggerAttack4() {
            ChangeAnimationState(ATTACK4_STATE);
        }

        public void TriggerShield() {
            ChangeAnimationState(SHIELD_STATE);
        }

        public void TriggerBlock() {
            ChangeAnimationState(BLOCK_STATE);
        }

        public void TriggerDie() {
            ChangeAnimationState(DIE_STATE);
        }

        /// <summary>
        /// 暈眩
        /// </summary>
        public void TriggerStun(float duration) {
            // Uses the same reciprocal as TriggerDash, so 2 s gives 0.5.
            _animator.SetFloat(_stunDuration, 1/duration);
            ChangeAnimationState(STUN_STATE);
        }


        /// <summary>
        /// 逃跑
        /// </summary>
        public void TriggerFlee() {
            ChangeAnimationState(FLEE_STATE);
        }

        /// <summary>
        /// 顏色
        /// </summary>
        /// <param name="color"></param>
        public void SetColor(Color color) {
            // Writes the tint to the renderer's block right away, so Update keeps it when it
            // reloads the block during a flash.
            _spriteRenderer.GetPropertyBlock(_propertyBlock);
            _propertyBlock.SetColor(_color, color);
            _spriteRenderer.SetPropertyBlock(_propertyBlock);
        }

        public void SetFlashColor(Color color) {
            // Only the alpha of this color drives the fade in Update. Character passes white,
            // whose alpha is 1.
            _flashColor = color;
            _propertyBlock.SetColor(_color, color);
        }

        public void FlipX(float x) {
            if (Mathf.Approximately(x, 0f)) {
                return;
            }

            Vector3 scale = _root.localScale;
            // Keeps the size of the current scale and changes only its sign. A scale.x of -2 with
            // x of 0.5 becomes 2, and an x near 0 returns early so facing is kept.
            float direction = x > 0 ? 1 : -1;
            scale.x = Mathf.Abs(scale.x) * direction;
            _root.localScale = scale;
        }

        /// <summary>
        /// 開始晃動
        /// </summary>
        public void StartShake() {
            // Calls made while already shaking do nothing, so only one shake coroutine runs.
            if (_shakeCoroutine == null) {
                _shakeCoroutine = StartCoroutine(ShakeCoroutine());
            }
        }

        /// <summary>
        /// 停止晃動
        /// </summary>
        public void StopShake() {
            if (_shakeCoroutine != null) {
                StopCoroutine(_shakeCoroutine);
                _shakeCoroutine = null;
                // The root returns to its local origin when shaking stops.
                _root.localPosition = Vector3.zero;
            }
        }

        public void ResetAnim()
        {
            ChangeAnimationState(IDLE_STATE);
            // After Die the state change is refused, but the sprite color still resets to white.
            _spriteRenderer.color = new Color(1, 1, 1, 1);
        }

        public void ChangeAnimationState(string state) {
            if (_currentAnimState == state) {
                return;
            }

            // Die is terminal: no later call, including ResetAnim, can leave it.
            if (_currentAnimState == DIE_STATE) {
                return;
            }

            _currentAnimState = state;
            _animator.Play(state);
        }

        #endregion

        #region Private Method

        /// <summary>
        /// 晃動骷髏頭
        /// </summary>
        /// <returns></returns>
        private IEnumerator ShakeCoroutine() {
            while (true) {
                // Picks a new random offset within a radius of 0.1 every frame.
                Vector2 pos = Random.insideUnitCircle * 0.1f;
                _root.localPosition = new Vector3(pos.x, pos.y);
                yield return null;
            }
        }
        #endregion
    }
}
