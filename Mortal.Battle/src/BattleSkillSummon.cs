/*
 * Moves a summoned object into place and then runs its behaviour. Setup stores the layer mask,
 * snaps the facing to 1 or -1, mirrors the body's x scale and starts Run. Run loads optional
 * animator data, walks toward the entry point at a fixed speed and then runs the overridable
 * Action.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using NaughtyAttributes;
using Mortal.Core;

namespace Mortal.Battle
{
    public class BattleSkillSummon : MonoBehaviour
    {
        [Header("物件參考")]
        [SerializeField]
        protected Transform _body;
        [SerializeField]
        [Label("動畫資源")]
        private AnimatorAssetController _animatorAssetController;

        [Header("進場設定")]
        [SerializeField]
        [Label("進場速度")]
        [MinValue(0.1f)]
        private float _enterSpeed = 8f;

        protected float DirectionX { get; private set; } = 1f;
        protected LayerMask LayerMask { get; private set; }

        public void Setup(Vector3 enterPosition, float directionX, LayerMask layerMask)
        {
            LayerMask = layerMask;
            SetDirection(directionX);
            StartCoroutine(Run(enterPosition));
        }

        protected void SetDirection(float directionX)
        {
            // Zero counts as facing right: 0 gives 1 and -0.3 gives -1.
            DirectionX = directionX >= 0f ? 1f : -1f;
            SetBodyScaleX();
        }

        private IEnumerator Run(Vector3 enterPosition)
        {
            if (_animatorAssetController != null)
            {
                yield return _animatorAssetController.LoadData();
            }

            yield return EnterField(enterPosition);
            yield return Action();
        }

        protected virtual IEnumerator EnterField(Vector3 enterPosition)
        {
            // Stops within 0.01 units; for example, at speed 8 and 60 frames per second each frame
            // moves about 0.133 units.
            while (Vector3.Distance(transform.position, enterPosition) > 0.01f)
            {
                transform.position = Vector3.MoveTowards(transform.position, enterPosition, _enterSpeed * Time.deltaTime);
                yield return null;
            }

            // Snaps exactly onto the target to remove the leftover distance below the 0.01
            // threshold.
            transform.position = enterPosition;
        }

        protected virtual IEnumerator Action()
        {
            yield return null;
        }

        private void SetBodyScaleX()
        {
            if (_body == null)
            {
                return;
            }

            Vector3 scale = _body.localScale;
            scale.x = DirectionX;
            _body.localScale = scale;
        }
    }
}
