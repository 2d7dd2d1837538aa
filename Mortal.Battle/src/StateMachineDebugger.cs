/*
 * Labels a character with the class name of its current state. OnEnable adds a blue TextMesh to
 * this GameObject, Update writes the current state's type name into it every frame, and OnDisable
 * destroys the TextMesh and its MeshRenderer, so toggling the component does not leave components
 * behind.
 */
using UnityEngine;

namespace Mortal.Battle
{
    /// <summary>
    /// 附加在角色身上以顯示角色當前狀態。
    /// </summary>
    /// 參考補充：https://learn.unity.com/tutorial/debugging-3?uv=4.6&pathwayId=5e00e548edbc2a0f50425cfc&missionId=5ff4caa1edbc2a6ac68cddd1#
    public class StateMachineDebugger : MonoBehaviour
    {
        private StateMachine _stateMachine;
        private TextMesh _textMesh;
        private void Update()
        {
            // Needs a StateMachine on this object whose CurrentState is set.
            _textMesh.text = _stateMachine.CurrentState.GetType().Name;
        }
        private void OnEnable()
        {
            _stateMachine = GetComponent<StateMachine>();
            _textMesh = gameObject.AddComponent<TextMesh>();
            _textMesh.anchor = TextAnchor.MiddleCenter;
            _textMesh.color = Color.blue;
            _textMesh.offsetZ = 2f;
            _textMesh.fontSize = 30;
            _textMesh.characterSize = .2f;
        }
        private void OnDisable()
        {
            Destroy(_textMesh);
            // Adding a TextMesh also adds a MeshRenderer, so that renderer is removed here as
            // well.
            Destroy(GetComponent<MeshRenderer>());
        }
    }
}
