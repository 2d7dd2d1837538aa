/*
 * Base MonoBehaviour that owns a character's StateMachine and drives it from Unity's update loop,
 * while subclasses supply the states and transitions. Awake builds the machine with the configured
 * delay range, finds the Character, hooks the animation end event and then calls OnAwake, so
 * overrides can already use both fields. Update and FixedUpdate forward to Tick and FixedTick
 * unless the level is over. Update also refreshes an optional debug label with the current state's
 * type name.
 */
using UnityEngine;
using NaughtyAttributes;
using Mortal.Core;
using System.Collections;

namespace Mortal.Battle
{
    //NPC、Player、Boss等個別繼承此一類別
    public abstract class CharacterStateMachine : MonoBehaviour
    {
        [SerializeField, Label("轉換延遲Min")]
        private float _delayMin = 1f;
        [SerializeField, Label("轉換延遲Max")]
        private float _delayMax = 1f;
        [SerializeField]
        private bool _debug;
        [SerializeField]
        private CharacterAnimationEvent _characterAnimationEvent;
        [SerializeField]
        private AnimatorAssetController _animatorAssetController;

        protected Character _character;
        protected StateMachine _stateMachine;
        private TextMesh _textMesh;

        private void Awake()
        {
            _stateMachine = new StateMachine(_delayMin, _delayMax);
            _character = GetComponent<Character>();
            if (_characterAnimationEvent == null)
                Debug.LogError($"{name} 找不到元件 CharacterAnimationEvent");
            _characterAnimationEvent.OnEnd += CharacterAnimationEndHandler;
            OnAwake();
        }

        private void CharacterAnimationEndHandler()
        {
            // Ties the end of any animation to whichever state is current at that moment, not to
            // the state that started the animation.
            _stateMachine.CurrentState.CanTransition = true;
        }

        private void Update()
        {
            if (GameLevelManager.Instance.IsGameOver) return;
            _stateMachine.Tick();
            DebugMode();
        }

        private void FixedUpdate()
        {
            if (GameLevelManager.Instance.IsGameOver) return;
            _stateMachine.FixedTick();
        }

        public void CanTransition(bool status)
        {
            if (_stateMachine.CurrentState != null)
                _stateMachine.CurrentState.CanTransition = status;
        }

        private void DebugMode()
        {
            if (_debug)
            {
                if (!_textMesh) InitialDebugTextMesh();
                _textMesh.text = _stateMachine.CurrentState.GetType().Name;
            }
            else
            {
                // Turning debug off clears the label but keeps the TextMesh, which is reused if
                // debug is switched on again.
                if (_textMesh) _textMesh.text = "";
            }
        }

        private void InitialDebugTextMesh()
        {
            _textMesh = gameObject.AddComponent<TextMesh>();
            _textMesh.anchor = TextAnchor.MiddleCenter;
            _textMesh.color = Color.blue;
            _textMesh.offsetZ = 2f;
            _textMesh.fontSize = 30;
            _textMesh.characterSize = 0.2f;
        }

        internal virtual void OnAwake()
        {

        }

        protected IEnumerator LoadAnimator()
        {
            // With no controller assigned the coroutine ends at once; subclasses yield on it
            // before building their states.
            if (_animatorAssetController != null)
                yield return _animatorAssetController.LoadData();
        }
    }
}
