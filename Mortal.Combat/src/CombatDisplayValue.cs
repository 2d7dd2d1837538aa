/*
 * Floating combat text pulled from a pool. Setup places it, raises its sorting order above earlier
 * ones, shows it and starts StartMove. StartMove tweens it by an offset, fades it out, then hands
 * it back to GenericObjectPool. Awake must have cached the TextMeshPro before Setup runs.
 */
using DG.Tweening;
using Mortal.Core;
using System.Collections;
using TMPro;
using UnityEngine;

namespace Mortal.Combat
{
    public class CombatDisplayValue : MonoBehaviour
    {
        #region Properties
        /// <summary>
        /// Shared by every instance and incremented on each Setup, so the newest text draws on top;
        /// e.g. the third Setup since load sorts at 4.
        /// </summary>
        public static int SortOrder = 1;
        #endregion

        #region Variables
        [SerializeField]
        private Ease _ease = Ease.Linear;
        [SerializeField]
        private Vector3 _moveOffset = Vector3.zero;
        [SerializeField]
        private float _duration = 0.5f;
        [SerializeField]
        private float _fadeDuration = 0.5f;
        private TextMeshPro _textMesh;
        private Color _textColor;
        #endregion

        private void Awake()
        {
            _textMesh = GetComponent<TextMeshPro>();
        }

        public void Setup(Vector3 position, string display, float size, Color color)
        {
            SortOrder++;
            _textMesh.sortingOrder = SortOrder;
            _textMesh.SetText(display.ToString());
            _textMesh.fontSize = size;
            _textColor = color;
            _textMesh.color = _textColor;
            transform.position = position;
            gameObject.SetActive(true);
            StartCoroutine(StartMove());
        }

        private IEnumerator StartMove()
        {
            Vector3 moveTo = transform.position + _moveOffset;
            yield return transform.DOLocalMove(moveTo, _duration).SetEase(_ease).WaitForCompletion();
            yield return _textMesh.DOFade(0f, _fadeDuration).WaitForCompletion();
            // Reached only after both tweens finish. The coroutine runs on this object, so
            // deactivating it earlier stops the sequence before the pool gets it back.
            GenericObjectPool<CombatDisplayValue>.Instance.ReturnToPool(this);
        }
    }
}
