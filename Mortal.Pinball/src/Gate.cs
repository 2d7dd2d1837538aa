/*
 * Coroutine that slides a gate left by _moveOffset from its starting x, over 0.5 s, and holds it
 * open for _waitDropDuration. It then slides it back over 0.5 s; callers yield on it to wait for
 * the whole cycle.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

namespace Mortal.Pinball {
    public class Gate : MonoBehaviour {
        [SerializeField] private float _waitDropDuration = 3f;
        [SerializeField, NaughtyAttributes.Label("水平移動量")] private float _moveOffset;
        private float _originX;

        private void Awake() {
            // The closed x is captured once at Awake, so each close returns to it.
            _originX = transform.position.x;
        }

        public IEnumerator GateAction() {
            // Example: origin 2 and offset 1.5 open the gate at x 0.5; a negative offset moves it
            // right instead.
            var endPOint = _originX - _moveOffset;
            // 開啟關卡
            yield return transform.DOMoveX(endPOint, 0.5f).WaitForCompletion();
            // 等待彈珠落下
            yield return new WaitForSeconds(_waitDropDuration);
            // 關上關卡
            yield return transform.DOMoveX(_originX, 0.5f).WaitForCompletion();
        }
    }
}
