/*
 * Base MonoBehaviour that owns a character's StateMachine and drives it from Unity's frame loop.
 * Awake creates the machine with the serialized delay range, finds the Character, hooks the
 * animation end event so a finished clip unlocks the current state, and then calls OnAwake for
 * subclasses. Subclasses build their states in Start after LoadAnimator. Update and FixedUpdate
 * tick the machine only while the level is not over, and an optional debug TextMesh shows the
 * current state's class name.
 */
using System.Collections;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Battle
{
    public abstract class CharacterStateMachine : MonoBehaviour
    {
        [SerializeField] private bool _debug;
        [SerializeField][Label("轉換延遲Min")] private float _delayMin = 1;
        [SerializeField][Label("轉換延遲Max")] private float _delayMax = 1;
        [SerializeField] private CharacterAnimationEvent _characterAnimationEvent;
        [SerializeField] private Core.AnimatorAssetController _animatorAssetController;


        protected Character _character;
        protected StateMachine _stateMachine;
        private TextMesh _textMesh;
    
        private void Awake()
        {
            _stateMachine = new StateMachine(_delayMin, _delayMax);
            _character = GetComponent<Character>();
            if (_characterAnimationEvent == null)
            {
                Debug.LogError(name + " 找不到元件 CharacterAnimationEvent");
            }

            _characterAnimationEvent.OnEnd += CharacterAnimationEndHandler;

            // OnAwake runs after _stateMachine and _character are set, so subclasses can build
            // their transition helpers with them.
            OnAwake();
        }

        private void CharacterAnimationEndHandler()
        {
            // States that lock themselves with CanTransition = false rely on this end-of-animation
            // event to be released.
            _stateMachine.CurrentState.CanTransition = true;
        }

        private void Update()
        {
            if (!GameLevelManager.Instance.IsGameOver)
            {
                _stateMachine.Tick();
                DebugMode();
            }
        }

        private void FixedUpdate()
        {
            if (!GameLevelManager.Instance.IsGameOver)
            {
                _stateMachine.FixedTick();
            }
        }

        public void CanTransition(bool status)
        {
            // CurrentState is null until a subclass's Start calls SetState, for example while the
            // animator is still loading, so such calls are ignored then.
            if (_stateMachine.CurrentState != null)
            {
                _stateMachine.CurrentState.CanTransition = status;
            }
        }

        private void DebugMode()
        {
            if (_debug)
            {
                if (!_textMesh)
                {
                    InitialDebugTextMesh();
                }
                _textMesh.text = _stateMachine.CurrentState.GetType().Name;
            }
            else
            {
                if (_textMesh)
                {
                    _textMesh.text = "";
                }
            }
        }

        private void InitialDebugTextMesh()
        {
            // The TextMesh is created lazily the first time debug is on; turning debug off later
            // only blanks its text.
            _textMesh = gameObject.AddComponent<TextMesh>();
            _textMesh.anchor = TextAnchor.MiddleCenter;
            _textMesh.color = Color.blue;
            _textMesh.offsetZ = 2;
            _textMesh.fontSize = 30;
            _textMesh.characterSize = 0.2f;
        }

        internal virtual void OnAwake()
        {

        }

        protected IEnumerator LoadAnimator()
        {
            if (_animatorAssetController != null)
            {
                // Without an AnimatorAssetController the coroutine ends at once, and the subclass
                // goes straight on to build its states.
                yield return _animatorAssetController.LoadData();
            }
        }
    }
}
