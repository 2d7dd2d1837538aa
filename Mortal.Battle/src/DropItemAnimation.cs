/*
 * Controls how a drop item looks. Restart makes every sprite opaque again and replays the normal
 * animator state from its start. StartDisappear fades all sprites to transparent together and
 * yields until that fade finishes.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;
using NaughtyAttributes;

namespace Mortal.Battle
{
    public class DropItemAnimation : MonoBehaviour
    {
        [SerializeField]
        private Animator _animator;
        [SerializeField]
        [Label("Sprites")]
        private SpriteRenderer[] _spriteRenderers;

        private readonly int _normalState = Animator.StringToHash("DropItem_Normal");

        private Sequence _sequence;

        /// <summary>
        /// 重新開始動畫
        /// </summary>
        public void Restart()
        {
            foreach(SpriteRenderer renderer in _spriteRenderers)
            {
                // This undoes the alpha left by an earlier StartDisappear, so a reused item is
                // fully visible again.
                renderer.color = new Color(1,1,1,1);
            }

            _animator.Play(_normalState, -1, 0);
        }

        /// <summary>
        /// 開始消失動畫
        /// </summary>
        /// <param name="duration"></param>
        /// <param name="loops"></param>
        /// <returns></returns>
        public IEnumerator StartDisappear(float duration, int loops) {
            _sequence = DOTween.Sequence();
            foreach(SpriteRenderer renderer in _spriteRenderers) {
                // Join runs every fade in parallel, so all sprites reach alpha 0 together after
                // duration seconds.
                _sequence.Join(renderer.DOFade(0, duration));
            }

            yield return _sequence.WaitForCompletion();
        }

        private void OnDisable()
        {
            // Kills the fade tween if the object is disabled while it is still running.
            _sequence.Kill();
        }
    }
}
