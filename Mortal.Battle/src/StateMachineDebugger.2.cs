/*
 * Shows the name of the current state's type above the object while the component is enabled.
 * OnEnable adds and styles a TextMesh, Update writes the state's class name into it each frame,
 * and OnDisable destroys the TextMesh and the MeshRenderer that draws it.
 */
using UnityEngine;

namespace Mortal.Battle
{
    public class StateMachineDebugger : MonoBehaviour
    {
        private StateMachine _stateMachine;
        private TextMesh     _textMesh;

        private void Update()
        {
            _textMesh.text = _stateMachine.CurrentState.GetType().Name;
        }

        private void OnEnable()
        {
            _stateMachine                 = GetComponent<StateMachine>();
            _textMesh                     = gameObject.AddComponent<TextMesh>();
            _textMesh.anchor              = TextAnchor.MiddleCenter;
            _textMesh.color               = Color.blue;
            _textMesh.offsetZ             = 2f;
            _textMesh.fontSize            = 30;
            _textMesh.characterSize       = 0.2f;
        }

        private void OnDisable()
        {
            Destroy(_textMesh);
            Destroy(GetComponent<MeshRenderer>());
        }
    }
}
