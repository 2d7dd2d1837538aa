/*
 * Turns input actions found in an InputActionAsset into movement data and latched action requests
 * for the player. Input callbacks set the _pressX flags only when the level is ready, unpaused,
 * the player has control and has the mana. Other code polls those flags with the XPressed methods
 * and clears them with SetPressX. Attack2 is a press-and-release action: a short press requests
 * Attack2, and a hold of at least _attack2HoldDuration requests Attack3. Update tracks the hold
 * time to show the charge effect.
 */
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Interactions;

namespace Mortal.Battle
{
    public class PlayerController : MonoBehaviour
    {
        /// <summary>
        /// Looked up in Awake with throwIfNotFound set to false. Every path must exist in the
        /// asset, because the found actions are used without null checks.
        /// </summary>
        private const string _moveActionPath = "Player/Move";

        private const string _dodgeActionPath = "Player/Dodge";

        private const string _attack1ActionPath = "Player/Attack1";

        private const string _attack2ActionPath = "Player/Attack2";

        private const string _talkActionPath = "Player/Talk";

        [SerializeField]
        private PlayerCharacter _player;

        [SerializeField]
        private InputActionAsset _inputActionAsset;

        [SerializeField]
        [LabelAttribute("拋射按住時間")]
        private double _attack2HoldDuration = 1.0;

        /// <summary>
        /// Latched requests. The input callbacks set them only when they are false, and only the
        /// SetPressX methods clear them, so one press stays pending until it is consumed.
        /// </summary>
        private bool _pressedDodge;

        private bool _pressAttack1;

        private bool _pressAttack2;

        private bool _pressAttack3;

        private bool _pressTalk;

        /// <summary>
        /// Stores the stick's Vector2 in x and y. GetMoveInput moves y into z for movement on the
        /// ground plane.
        /// </summary>
        private Vector3 _moveDelta = Vector2.zero;

        private InputAction _moveAction;

        private InputAction _dodgeAction;

        private InputAction _attack1Action;

        private InputAction _attack2Action;

        private InputAction _talkAction;

        /// <summary>
        /// Grows every frame in Update. It is reset to zero when Attack2 starts or when control is
        /// lost, so only its value since the last press matters.
        /// </summary>
        private float _attackHoldTime;

        private bool _isCharge;

        private bool _holdAttack2;

        /// <summary>
        /// Runs before OnEnable, so the actions exist when RegistAction subscribes to them.
        /// </summary>
        private void Awake()
        {
            _moveAction = _inputActionAsset.FindAction(_moveActionPath, false);
            _dodgeAction = _inputActionAsset.FindAction(_dodgeActionPath, false);
            _attack1Action = _inputActionAsset.FindAction(_attack1ActionPath, false);
            _attack2Action = _inputActionAsset.FindAction(_attack2ActionPath, false);
            _talkAction = _inputActionAsset.FindAction(_talkActionPath, false);
        }

        /// <summary>
        /// Losing control cancels any Attack2 hold in progress: it stops the charge effect and
        /// resets the action so that a later release does not count. Otherwise, the charge effect
        /// starts once per hold when the hold time reaches the threshold.
        /// </summary>
        private void Update()
        {
            _attackHoldTime += Time.deltaTime;
            if (_player.Character.LoseControl)
            {
                _holdAttack2 = false;
                _attackHoldTime = 0f;
                _player.StopChargeVFX();
                _isCharge = false;
                _attack2Action.Reset();
            }
            if (_holdAttack2 && _attackHoldTime >= _attack2HoldDuration && !_isCharge)
            {
                _player.StartChargeVFX();
                _isCharge = true;
            }
        }

        /// <summary>
        /// Subscribing here and unsubscribing in OnDisable keeps handlers from being added twice
        /// across enable cycles.
        /// </summary>
        private void OnEnable()
        {
            RegistAction();
        }

        private void OnDisable()
        {
            UnRegistAction();
        }

        private void OnDestory()
        {
            UnRegistAction();
        }

        /// <summary>
        /// Attack2 listens to both started and performed. Started begins timing the hold, and
        /// performed decides the attack from the press duration.
        /// </summary>
        public void RegistAction()
        {
            _moveAction.performed += MoveActionChanged;
            _moveAction.canceled += MoveActionChanged;
            _moveAction.Enable();
            _dodgeAction.performed += DodgeActionStarted;
            _dodgeAction.Enable();
            _attack1Action.performed += Attack1ActionStarted;
            _attack1Action.Enable();
            _attack2Action.started += Attack2ActionStarted;
            _attack2Action.performed += Attack2ActionPerformed;
            _attack2Action.Enable();
            _talkAction.performed += TalkActionStarted;
            _talkAction.Enable();
        }

        public void UnRegistAction()
        {
            _moveAction.performed -= MoveActionChanged;
            _moveAction.canceled -= MoveActionChanged;
            _moveAction.Disable();
            _dodgeAction.performed -= DodgeActionStarted;
            _dodgeAction.Disable();
            _attack1Action.performed -= Attack1ActionStarted;
            _attack1Action.Disable();
            _attack2Action.started -= Attack2ActionStarted;
            _attack2Action.performed -= Attack2ActionPerformed;
            _attack2Action.Disable();
            _talkAction.performed -= TalkActionStarted;
            _talkAction.Disable();
        }

        /// <summary>
        /// Toggles the actions without touching their subscriptions, unlike RegistAction and
        /// UnRegistAction.
        /// </summary>
        public void EnableActions()
        {
            _moveAction.Enable();
            _dodgeAction.Enable();
            _attack1Action.Enable();
            _attack2Action.Enable();
            _talkAction.Enable();
        }

        public void DisableActions()
        {
            _moveAction.Disable();
            _dodgeAction.Disable();
            _attack1Action.Disable();
            _attack2Action.Disable();
            _talkAction.Disable();
        }

        /// <summary>
        /// Handles both performed and canceled. On release, ReadValue returns zero and the stored
        /// movement clears.
        /// </summary>
        private void MoveActionChanged(InputAction.CallbackContext obj)
        {
            if (!IsReady())
            {
                _moveDelta = Vector3.zero;
            }
            else
            {
                // When the character's current speed is zero or below, the method returns early
                // and the previous _moveDelta is kept.
                if ((double)_player.Character.Movement.CurrentSpeed <= 0.0)
                {
                    return;
                }
                if (_player.Character.LoseControl)
                {
                    _moveDelta = Vector3.zero;
                }
                else
                {
                    _moveDelta = obj.action.ReadValue<Vector2>();
                }
            }
        }

        /// <summary>
        /// Sets the dodge request only when the level is ready, the player can afford the dodge and
        /// has control, and no dodge is already pending.
        /// </summary>
        private void DodgeActionStarted(InputAction.CallbackContext obj)
        {
            if (IsReady() && _player.CanDodge() && !_player.Character.LoseControl && !_pressedDodge)
            {
                _pressedDodge = true;
            }
        }

        private void Attack1ActionStarted(InputAction.CallbackContext obj)
        {
            if (IsReady() && _player.CanAttack1() && !_player.Character.LoseControl && !_pressAttack1)
            {
                _pressAttack1 = true;
            }
        }

        /// <summary>
        /// Starts the hold timer without checking mana. The mana checks run only on release in
        /// Attack2ActionPerformed.
        /// </summary>
        private void Attack2ActionStarted(InputAction.CallbackContext obj)
        {
            if (IsReady() && !_player.Character.LoseControl)
            {
                _holdAttack2 = true;
                _isCharge = false;
                _attackHoldTime = 0f;
                Debug.Log($"attack2 performed, interaction: {obj.interaction}");
            }
        }

        /// <summary>
        /// Clears the hold state before the readiness check, so charging stops even when the
        /// release is then ignored.
        /// </summary>
        private void Attack2ActionPerformed(InputAction.CallbackContext obj)
        {
            _holdAttack2 = false;
            if (!IsReady() || _player.Character.LoseControl)
            {
                return;
            }
            Debug.Log($"attack2 performed, interaction: {obj.interaction}");
            // Only press interactions carry a duration used here. Any other interaction is
            // ignored.
            if (!(obj.interaction is PressInteraction))
            {
                return;
            }
            double duration = obj.duration;
            Debug.Log($"attack2 duration: {duration}");
            // With the default threshold of 1.0, a 0.4-second press requests Attack2 and a
            // 1.2-second hold requests Attack3, each only if mana covers that attack's cost.
            if (duration < (double)_attack2HoldDuration)
            {
                if (_player.CanAttack2() && !_pressAttack2)
                {
                    _pressAttack2 = true;
                }
            }
            else if (_player.CanAttack3() && !_pressAttack3)
            {
                _pressAttack3 = true;
            }
        }

        private void TalkActionStarted(InputAction.CallbackContext obj)
        {
            if (IsReady() && _player.CanTalk() && !_player.Character.LoseControl && !_pressTalk)
            {
                _pressTalk = true;
            }
        }

        /// <summary>
        /// False while the level is paused. Otherwise it returns the level manager's ready state.
        /// </summary>
        private bool IsReady()
        {
            if (!GameLevelManager.Instance.IsPause)
            {
                return GameLevelManager.Instance.IsReady;
            }
            return false;
        }

        /// <summary>
        /// Returns a zero vector until a move callback has stored input.
        /// </summary>
        public Vector3 GetMoveInput()
        {
            return new Vector3(_moveDelta.x, 0f, _moveDelta.y);
        }

        public bool DodgePressed()
        {
            return _pressedDodge;
        }

        public bool Attack1Pressed()
        {
            return _pressAttack1;
        }

        public bool Attack2Pressed()
        {
            return _pressAttack2;
        }

        public bool Attack3Pressed()
        {
            return _pressAttack3;
        }

        public bool TalkPressed()
        {
            return _pressTalk;
        }

        public void SetPressDodge(bool value)
        {
            _pressedDodge = value;
        }

        public void SetPressAttack1(bool value)
        {
            _pressAttack1 = value;
        }

        public void SetPressAttack2(bool value)
        {
            _pressAttack2 = value;
        }

        public void SetPressAttack3(bool value)
        {
            _pressAttack3 = value;
        }

        public void SetPressTalk(bool value)
        {
            _pressTalk = value;
        }

        public void ResetMoveData()
        {
            _moveDelta = Vector3.zero;
        }
    }
}
