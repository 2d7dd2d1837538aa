/*
 * Plays a character's sprite Animator states directly by name and tints the sprite through a
 * MaterialPropertyBlock. ChangeAnimationState skips replaying the current state and locks once Die
 * has played, so every trigger after death does nothing. A flash colour set by SetFlashColor fades
 * its alpha in Update into the additive colour. A shake coroutine jitters the root transform until
 * it is stopped, and FlipX mirrors the root by the sign of a horizontal input.
 */
using UnityEngine;

namespace Mortal.Battle
{
    public class CharacterAnimation : MonoBehaviour
    {

        [SerializeField]
        private SpriteRenderer _spriteRenderer;
        [SerializeField]
        private Transform _root;
        [SerializeField]
        [Range(0f, 1f)]
        private float _runMultipleRatio = 1;

        /// <summary>
        /// Names are hashed once; the sprite shader and Animator parameters must use exactly these
        /// names.
        /// </summary>
        private readonly int _color = Shader.PropertyToID("_Color");
        private readonly int _addColor = Shader.PropertyToID("_AddColor");
        private readonly int _dashDuration = Animator.StringToHash("DashDuration");
        private readonly int _runMultiplier = Animator.StringToHash("RunMultiplier");
        private readonly int _stunDuration = Animator.StringToHash("StunDuration");
        private readonly int _actionSpeed = Animator.StringToHash("ActionSpeed");

        /// <summary>
        /// Alpha drops by 6 per second, so a full-strength flash lasts about a sixth of a second.
        /// </summary>
        private float _flashSpeed = 6f;
        private const string IDLE_STATE = "Idle";
        private const string DASH_STATE = "Dash";
        private const string RUN_STATE = "Run";
        private const string ATTACK1_STATE = "Attack1";
        private const string ATTACK2_STATE = "Attack2";
        private const string ATTACK3_STATE = "Attack3";
        private const string ATTACK4_STATE = "Attack4";
        private const string SHIELD_STATE = "Shield";
        private const string BLOCK_STATE = "Block";
        private const string DIE_STATE = "Die";
        private const string HURT_STATE = "Hurt";
        private const string STUN_STATE = "Stun";
        private const string FLEE_STATE = "Flee";
        private const string TALK_STATE = "Talk";
        private const string FAKE_DIE_STATE = "FakeDie";

        private MaterialPropertyBlock _propertyBlock;
        private Animator _animator;
        private Coroutine _shakeCoroutine;
        private Color _flashColor;
        /// <summary>
        /// Empty at first, so the first requested state always plays.
        /// </summary>
        private string _currentAnimState = "";

        public float RootScaleX { get => _root.localScale.x; }

        private void Awake()
        {
            _animator = GetComponent<Animator>();
            _propertyBlock = new MaterialPropertyBlock();
            // Alpha 0 keeps Update idle until a flash is set.
            _flashColor = new Color(1f, 0f, 0f, 0f);
        }

        private void Update()
        {
            if (_flashColor.a > 0)
            {
                // The renderer's current block is read back first so that other properties survive
                // the write.
                _spriteRenderer.GetPropertyBlock(_propertyBlock);
                _flashColor.a = Mathf.Clamp01(_flashColor.a - _flashSpeed * Time.deltaTime);
                _propertyBlock.SetColor(_addColor, _flashColor);
                _spriteRenderer.SetPropertyBlock(_propertyBlock);
            }
        }

        private void OnDestroy()
        {
            StopShake();
        }

        public void TriggerDash(float duration)
        {
            // Duration becomes a playback speed: 0.5 seconds gives 2.
            _animator.SetFloat(_dashDuration, 1f / duration);
            ChangeAnimationState(DASH_STATE);
        }

        public void TriggerIdle() { ChangeAnimationState(IDLE_STATE); }
        public void TriggerTalk() { ChangeAnimationState(TALK_STATE); }
        public void TriggerFakeDie() { ChangeAnimationState(FAKE_DIE_STATE); }

        public void SetRun(bool value)
        {
            if (value) ChangeAnimationState(RUN_STATE);
            else ChangeAnimationState(IDLE_STATE);
        }
        public void SetDash(bool value)
        {
            if (value) ChangeAnimationState(DASH_STATE);
            else ChangeAnimationState(IDLE_STATE);
        }
        public void SetActionSpeed(float speed)
        {
            _animator.SetFloat(_actionSpeed, speed);
        }
        public void SetRunMultiplier(float speed)
        {
            // The ratio, limited to 0..1 in the inspector, scales speed: speed 4 with ratio 0.5
            // gives 2.
            float multiplier = speed * _runMultipleRatio;
            _animator.SetFloat(_runMultiplier, multiplier);
        }
        public void TriggerHurt() { ChangeAnimationState(HURT_STATE); }
        public void TriggerAttack1() { ChangeAnimationState(ATTACK1_STATE); }
        public void TriggerAttack2() { ChangeAnimationState(ATTACK2_STATE); }
        public void TriggerAttack3() { ChangeAnimationState(ATTACK3_STATE); }
        public void TriggerAttack4() { ChangeAnimationState(ATTACK4_STATE); }
        public void TriggerShield() { ChangeAnimationState(SHIELD_STATE); }
        public void TriggerBlock() { ChangeAnimationState(BLOCK_STATE); }
        public void TriggerDie() { ChangeAnimationState(DIE_STATE); }
        public void TriggerStun(float duration)
        {
            _animator.SetFloat(_stunDuration, 1f / duration);
            ChangeAnimationState(STUN_STATE);
        }
        public void TriggerFlee() { ChangeAnimationState(FLEE_STATE); }

        public void SetColor(Color color) { _spriteRenderer.GetPropertyBlock(_propertyBlock); _propertyBlock.SetColor(_color, color); _spriteRenderer.SetPropertyBlock(_propertyBlock); }
        public void SetFlashColor(Color color)
        {
            // Update fades from this colour's alpha, starting on the next frame.
            _flashColor = color;
            _propertyBlock.SetColor(_color, color);
        }

        public void FlipX(float x)
        {
            // An input near zero keeps the current facing.
            if (Mathf.Approximately(x, 0f)) return;
            var scale = _root.localScale;
            var sign = x > 0f ? 1f : -1f;
            // Only the sign changes and the scale magnitude is kept: an input of −3 gives a
            // negative x scale.
            scale.x = Mathf.Abs(scale.x) * sign;
            _root.localScale = scale;
        }

        /// <summary>
        /// A shake already running is not started twice.
        /// </summary>
        public void StartShake() { if (_shakeCoroutine == null) _shakeCoroutine = StartCoroutine(ShakeCoroutine()); }
        /// <summary>
        /// Stopping also puts the root back at its local origin.
        /// </summary>
        public void StopShake() { if (_shakeCoroutine != null) { StopCoroutine(_shakeCoroutine); _shakeCoroutine = null; _root.localPosition = Vector3.zero; } }
        public void ResetAnim()
        {
            ChangeAnimationState(IDLE_STATE);
            _spriteRenderer.color = new Color(1f, 1f, 1f, 1f);
        }

        public void ChangeAnimationState(string state)
        {
            // Once Die has played, the state never changes again on this object.
            if (_currentAnimState == state) return;
            if (_currentAnimState == DIE_STATE) return;
            _currentAnimState = state;
            _animator.Play(state);
        }

        private System.Collections.IEnumerator ShakeCoroutine()
        {
            while (true)
            {
                // Each frame sets a fresh offset of up to 0.1 units; offsets do not accumulate.
                var offset = Random.insideUnitCircle * 0.1f;
                _root.localPosition = new Vector3(offset.x, offset.y);
                yield return null;
            }

        }
    }
}
