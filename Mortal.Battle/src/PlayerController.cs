/*
 * Turns Input System actions into a movement vector and one-shot press flags for the player
 * character. Awake looks up the actions by path, OnEnable attaches the handlers and enables the
 * actions, and OnDisable detaches and disables them. Each handler checks the level manager's state
 * and whether the character has lost control before it sets a flag. Handlers only set flags to
 * true, and they return to false only through the SetPress methods. Attack2 depends on how long it
 * is held: Update tracks the hold time to start the charge effect, and on release the press
 * duration chooses between Attack2 and Attack3.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Interactions;
using DG.Tweening;
using UnityEngine.Events;
using Cinemachine;
using NaughtyAttributes;

namespace Mortal.Battle
{
    public class PlayerController : MonoBehaviour
    {
        /// <summary>
        /// FindAction resolves these as map and action names, once, in Awake.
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
        [Label("拋射按住時間")]
        private double _attack2HoldDuration = 1.0;

        #region Params
        private bool _pressedDodge = false;
        private bool _pressAttack1 = false;
        private bool _pressAttack2 = false;
        private bool _pressAttack3 = false;
        private bool _pressTalk = false;
        /// <summary>
        /// Holds the raw stick vector in x and y; GetMoveInput maps y onto the world z axis.
        /// </summary>
        private Vector3 _moveDelta = Vector2.zero;
        #endregion

        #region Define
        private InputAction _moveAction;
        private InputAction _dodgeAction;
        private InputAction _attack1Action;
        private InputAction _attack2Action;
        private InputAction _talkAction;

        /// <summary>
        /// Restarts at zero on each Attack2 press and on loss of control, and grows every frame
        /// otherwise.
        /// </summary>
        private float _attackHoldTime = 0f;
        /// <summary>
        /// Makes StartChargeVFX fire only once per hold.
        /// </summary>
        private bool _isCharge = false;
        /// <summary>
        /// True from an Attack2 press until its performed callback or until control is lost.
        /// </summary>
        private bool _holdAttack2 = false;
        #endregion

        #region MonoBehaviour
        private void Awake()
        {
            // The lookups happen only here, so RegistAction needs Awake to have run first, which
            // Unity does before OnEnable on an active object.
            _moveAction = _inputActionAsset.FindAction(_moveActionPath);
            _dodgeAction = _inputActionAsset.FindAction(_dodgeActionPath);
            _attack1Action = _inputActionAsset.FindAction(_attack1ActionPath);
            _attack2Action = _inputActionAsset.FindAction(_attack2ActionPath);
            _talkAction = _inputActionAsset.FindAction(_talkActionPath);
        }

        private void Update()
        {
            // Grows even when nothing is held; it only matters after Attack2ActionStarted resets
            // it.
            _attackHoldTime += Time.deltaTime;

            // Losing control cancels a charge: the timer and flags reset, the effect stops, and
            // Reset cancels the action's press in progress.
            if (_player.Character.LoseControl)
            {
                _holdAttack2 = false;
                _attackHoldTime = 0f;
                _player.StopChargeVFX();
                _isCharge = false;
                _attack2Action.Reset();
            }

            // For example, with a 1.0 second threshold, a hold that reaches 1.02 seconds starts
            // the charge effect on that frame, and _isCharge blocks repeat calls.
            if (_holdAttack2 && _attackHoldTime >= _attack2HoldDuration && !_isCharge)
            {
                _player.StartChargeVFX();
                _isCharge = true;
            }
        }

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
        #endregion MonoBehaviour

        #region Functions
        public void RegistAction()
        {
            // Performed and canceled go to the same handler, so releasing the stick also reaches
            // MoveActionChanged.
            _moveAction.performed += MoveActionChanged;
            _moveAction.canceled += MoveActionChanged;
            _moveAction.Enable();

            _dodgeAction.performed += DodgeActionStarted;
            _dodgeAction.Enable();

            _attack1Action.performed += Attack1ActionStarted;
            _attack1Action.Enable();

            // Started marks the press and begins the hold timer; performed is treated as the
            // release and picks the attack from the press duration.
            _attack2Action.started += Attack2ActionStarted;
            _attack2Action.performed += Attack2ActionPerformed;
            _attack2Action.Enable();

            _talkAction.performed += TalkActionStarted;
            _talkAction.Enable();
        }

        /// <summary>
        /// Mirrors RegistAction; removing the handlers keeps repeated enable cycles from attaching
        /// them twice.
        /// </summary>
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
        /// Toggles the actions without touching the handlers, so input can be paused while the
        /// subscriptions stay attached.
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

        #region Action
        private void MoveActionChanged(InputAction.CallbackContext obj)
        {
            // While the level is paused, not ready or playing an event, movement is cleared so the
            // character stops.
            if (!IsReady())
            {
                _moveDelta = Vector3.zero;
                return;
            }
            // While speed is zero a new direction is ignored and the previous one stays in effect,
            // but a release clears it, so the player does not run on once speed returns.
            if (_player.Character.Movement.CurrentSpeed <= 0f)
            {
                if (obj.canceled) _moveDelta = Vector3.zero;
                return;
            }
            if (_player.Character.LoseControl)
            {
                _moveDelta = Vector3.zero;
                return;
            }

            // On cancel this reads the default value, a zero vector.
            _moveDelta = obj.action.ReadValue<Vector2>();
        }

        private void DodgeActionStarted(InputAction.CallbackContext obj)
        {
            if (!IsReady())
            {
                return;
            }
            if (!_player.CanDodge())
            {
                return;
            }
            if (_player.Character.LoseControl)
            {
                return;
            }

            // Set once and left true until SetPressDodge clears it; further presses before then
            // change nothing.
            if (!_pressedDodge)
            {
                _pressedDodge = true;
            }
        }

        private void Attack1ActionStarted(InputAction.CallbackContext obj)
        {
            if (!IsReady())
            {
                return;
            }
            if (!_player.CanAttack1())
            {
                return;
            }
            if (_player.Character.LoseControl)
            {
                return;
            }

            if (!_pressAttack1)
            {
                _pressAttack1 = true;
            }
        }

        private void Attack2ActionStarted(InputAction.CallbackContext obj)
        {
            if (!IsReady())
            {
                return;
            }
            if (_player.Character.LoseControl)
            {
                return;
            }

            // Starts a new hold: clears the charge state and restarts the timer that Update
            // compares with the hold duration.
            _holdAttack2 = true;
            _isCharge = false;
            _attackHoldTime = 0f;
            Debug.Log($"attack2 performed, interaction: {obj.interaction}");
        }

        private void Attack2ActionPerformed(InputAction.CallbackContext obj)
        {
            // Cleared before the checks so no charge effect starts after release, even when the
            // checks below return early.
            _holdAttack2 = false;

            if (!IsReady())
            {
                return;
            }
            if (_player.Character.LoseControl)
            {
                return;
            }
            Debug.Log($"attack2 performed, interaction: {obj.interaction}");
            //Release
            if (obj.interaction is PressInteraction)
            {
                var time = obj.duration;
                Debug.Log($"attack2 duration: {time}");
                // Duration is in seconds since the press began; for example, with a 1.0 threshold,
                // 0.4 asks for Attack2 and 1.3 asks for Attack3, each only if the player allows
                // it.
                if (time < _attack2HoldDuration)
                {
                    if (_player.CanAttack2())
                    {
                        if (!_pressAttack2)
                        {
                            _pressAttack2 = true;
                        }
                        return;
                    }
                }
                else
                {
                    if (_player.CanAttack3())
                    {
                        if (!_pressAttack3)
                        {
                            _pressAttack3 = true;
                        }
                    }
                }
            }
        }

        private void TalkActionStarted(InputAction.CallbackContext obj)
        {
            if (!IsReady())
            {
                return;
            }
            if (!_player.CanTalk())
            {
                return;
            }
            if (_player.Character.LoseControl)
            {
                return;
            }

            if (!_pressTalk)
            {
                _pressTalk = true;
            }
        }

        private bool IsReady()
        {
            // Instance is read without a null check, so a level manager must exist before any
            // input arrives.
            return !GameLevelManager.Instance.IsPause &&
                   GameLevelManager.Instance.IsReady &&
                   !GameLevelManager.Instance.IsEventPlaying;
        }
        #endregion Action
        #region Move
        public Vector3 GetMoveInput()
        {
            // Maps stick y to world z; for example, (0.5, 1) becomes (0.5, 0, 1), for movement on
            // the ground plane.
            return new Vector3(_moveDelta.x, 0, _moveDelta.y);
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
        #endregion Move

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

        /// <summary>
        /// Clears only movement; the press flags keep their values.
        /// </summary>
        public void ResetMoveData()
        {
            _moveDelta = Vector3.zero;
        }
        #endregion Functions
    }
}
