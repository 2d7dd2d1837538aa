/*
 * Animates taking the pinball table apart in two ways. Scatter gives loose rigidbodies a random
 * outward velocity and spin away from the center and registers them. Update then disables each one
 * once it falls _recycleDistance below the center. Play is a coroutine that runs the stages in
 * order: it plays each stage's sound and flies out its parts one per interval. At the end it waits
 * one more flight duration so the last tween can end. Parts fly on DOTween jump and rotate tweens,
 * not physics, and are deactivated when their sequence completes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Mortal.Core;
using UnityEngine;
namespace Mortal.Pinball {

    // 小朋友拆彈珠檯玩的劇本 3 幕結構：
    //   第一幕：物理物件隨機散落（掉到中心點下方後自動關閉）
    //   之後各拆解階段：部件依序飛出、落下後關閉
    public class PinballDismantle : MonoBehaviour {
        /// <summary>
        /// Inspector settings for one stage; in each Vector2 range, x and y are the min and max
        /// passed to Random.Range.
        /// </summary>
        [Serializable]
        public class DismantleStage {
            [NaughtyAttributes.Label("部件")] public Transform[] _parts;
            [NaughtyAttributes.Label("拆開子物件"), Tooltip("勾選時，部件底下的每個子物件各自飛出；沒有子物件的部件則整個飛出")] public bool _splitChildren;
            [NaughtyAttributes.Label("音效")] public SoundData _sound;
            [NaughtyAttributes.Label("備註")] public string _devNote = "";
            [NaughtyAttributes.Label("部件間隔")] public float _partInterval = 0.1f;
            [NaughtyAttributes.Label("階段結束等待")] public float _delayAfter = 0.3f;
            [NaughtyAttributes.Label("飛行時間")] public float _duration = 1.2f;
            [NaughtyAttributes.Label("彈跳高度")] public float _jumpPower = 2f;
            [NaughtyAttributes.Label("水平距離"), NaughtyAttributes.MinMaxSlider(0f, 20)] public Vector2 _horizontalRange = new Vector2(3, 6);
            [NaughtyAttributes.Label("下落距離")] public float _fallDistance = 15f;
            [NaughtyAttributes.Label("旋轉角度"), NaughtyAttributes.MinMaxSlider(0f, 1080f)] public Vector2 _rotateRange = new Vector2(90, 360);
        }

        [Header("物理物件（Pin、柱子、彈珠）")]
        [SerializeField, NaughtyAttributes.Label("水平速度"), NaughtyAttributes.MinMaxSlider(0f, 20f)]
        private Vector2 _scatterSpeedX = new Vector2(1f, 4f);
        [SerializeField, NaughtyAttributes.Label("向上速度"), NaughtyAttributes.MinMaxSlider(0f, 20f)]
        private Vector2 _scatterSpeedY = new Vector2(2f, 6f);
        [SerializeField, NaughtyAttributes.Label("旋轉速度"), NaughtyAttributes.MinMaxSlider(0f, 1440f)]
        private Vector2 _scatterAngularSpeed = new Vector2(180f, 720f);
        [SerializeField, NaughtyAttributes.Label("回收距離"), Tooltip("物理物件掉到中心點下方這個距離後關閉")]
        private float _recycleDistance = 15f;

        [SerializeField, NaughtyAttributes.Label("中心點")] private Transform _center;
        [SerializeField, NaughtyAttributes.Label("拆解階段")] private DismantleStage[] _stages;

        /// <summary>
        /// Bodies passed to Scatter that Update still watches; the Contains check keeps duplicates
        /// out.
        /// </summary>
        private readonly List<Rigidbody2D> _scatterBodies = new List<Rigidbody2D>();

        /// <summary>
        /// Without a center transform, this object's own position serves as the center.
        /// </summary>
        private float CenterX => _center != null ? _center.position.x : transform.position.x;
        private float CenterY => _center != null ? _center.position.y : transform.position.y;

        private void Update() {
            if (_scatterBodies.Count == 0) return;

            // Example: center y 2 and recycle distance 15 give a limit of -13; any watched body
            // below that is switched off.
            var limitY = CenterY - _recycleDistance;
            // Iterates backwards so RemoveAt does not skip the element after a removed one.
            for (int i = _scatterBodies.Count - 1; i >= 0; i--) {
                var body = _scatterBodies[i];
                // Destroyed or already inactive bodies are dropped from the list without being
                // touched.
                if (body == null || !body.gameObject.activeInHierarchy) {
                    _scatterBodies.RemoveAt(i);
                    continue;
                }
                if (body.position.y < limitY) {
                    body.gameObject.SetActive(false);
                    _scatterBodies.RemoveAt(i);
                }
            }
        }

        /// <summary>第一幕：物理物件隨機散開，由 Update 負責回收。</summary>
        public void Scatter(IEnumerable<Rigidbody2D> bodies) {
            var centerX = CenterX;
            foreach (var body in bodies) {
                if (body == null || !body.gameObject.activeInHierarchy) continue;
                // Making the body dynamic lets gravity take over after the initial push.
                body.bodyType = RigidbodyType2D.Dynamic;

                var dx = body.position.x - centerX;
                // Bodies right of center fly right and those left of it fly left; a body within
                // 0.01 of center picks a side at random.
                var sign = Mathf.Abs(dx) < 0.01f ? (UnityEngine.Random.value < 0.5f ? -1f : 1f) : Mathf.Sign(dx);

                body.velocity = new Vector2(
                    sign * UnityEngine.Random.Range(_scatterSpeedX.x, _scatterSpeedX.y),
                    UnityEngine.Random.Range(_scatterSpeedY.x, _scatterSpeedY.y)
                );
                // Spin direction is drawn separately from travel direction, so either spin can go
                // with either side.
                body.angularVelocity = (UnityEngine.Random.value < 0.5f ? -1f : 1f) * UnityEngine.Random.Range(_scatterAngularSpeed.x, _scatterAngularSpeed.y);

                if (!_scatterBodies.Contains(body)) _scatterBodies.Add(body);
            }
        }

        public IEnumerator Play() {
            // Center x is read once, so moving the center during Play does not shift later stages.
            var centerX = CenterX;
            float lastDuration = 0f;
            foreach (var stage in _stages) {
                if (stage._sound != null) SoundManager.Instance.PlaySound(stage._sound.Key);
                foreach (var part in GetParts(stage)) {
                    FlyOut(part, stage, centerX);
                    // Only the most recent part's duration is kept, for the final wait; with no
                    // parts at all it stays 0.
                    lastDuration = stage._duration;
                    yield return new WaitForSeconds(stage._partInterval);
                }
                yield return new WaitForSeconds(stage._delayAfter);
            }
            // Example: if the last part flown had a 1.2 s flight, Play ends 1.2 s after the last
            // stage's interval and delay, giving that tween time to finish.
            yield return new WaitForSeconds(lastDuration);
        }

        // 決定階段實際飛出的部件清單
        private IEnumerable<Transform> GetParts(DismantleStage stage) {
            // Being an iterator, it checks activity as Play reaches each part, after the earlier
            // waits have passed.
            foreach (var part in stage._parts) {
                if (part == null || !part.gameObject.activeInHierarchy) continue;
                if (!stage._splitChildren) {
                    yield return part;
                    continue;
                }

                // Only active direct children are collected; a part with none flies out as one
                // piece.
                var children = new List<Transform>();
                foreach (Transform child in part) {
                    if (child.gameObject.activeInHierarchy) children.Add(child);
                }
                if (children.Count == 0) {
                    yield return part;
                } else {
                    foreach (var child in children) yield return child;
                }
            }
        }

        private void FlyOut(Transform part, DismantleStage stage, float centerX) {
            // Kills any running tweens on the part so the new flight does not fight an old one.
            part.DOKill();
            // Colliders on the part and its children are turned off so the flying piece hits
            // nothing.
            foreach (var col in part.GetComponentsInChildren<Collider2D>()) col.enabled = false;

            var dx = part.position.x - centerX;
            var sign = Mathf.Abs(dx) < 0.01f ? (UnityEngine.Random.value < 0.5f ? -1f : 1f) : Mathf.Sign(dx);

            // 落下時水平向外偏移 + 下墜
            var targetPos = part.position;
            targetPos.x += sign * UnityEngine.Random.Range(stage._horizontalRange.x, stage._horizontalRange.y);
            // Example: a part at (4, 1) with center 0, horizontal range 3–6 and fall 15 lands at x
            // between 7 and 10, y -14.
            targetPos.y -= stage._fallDistance;

            // 落下時依飛出方向旋轉
            float rotateAngle = -sign * UnityEngine.Random.Range(stage._rotateRange.x, stage._rotateRange.y);
            var targetRotation = part.eulerAngles + new Vector3(0f, 0f, rotateAngle);

            // Jump and rotation run together over the same duration; when both end, the part is
            // deactivated, not destroyed.
            DOTween.Sequence()
                .Join(part.DOJump(targetPos, stage._jumpPower, 1, stage._duration))
                .Join(part.DORotate(targetRotation, stage._duration, RotateMode.FastBeyond360)
                    .SetEase(Ease.Linear))
                .OnComplete(() => part.gameObject.SetActive(false));

        }


    }
}
