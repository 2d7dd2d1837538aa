/*
 * Floating number shown over a character for damage or healing. Setup places a pooled popup,
 * styles its text by sign and critical flag, and starts a coroutine that lifts it and fades it out
 * before returning it to the generic pool. A static counter raises the sorting order for every
 * popup, so newer numbers draw on top.
 */
using System.Collections;
using Mortal.Core;
using TMPro;
using UnityEngine;

namespace Mortal.Battle
{
    public class DamagePopup : MonoBehaviour
    {
        [SerializeField] private Color _damageColor          = Color.white;
        [SerializeField] private Color _criticalDamageColor  = Color.white;
        [SerializeField] private Color _restoreColor         = Color.white;
        private readonly         float _showTime           = 1f;
        private readonly         float _fadeoutSpeed       = 3f;
        
        /// <summary>
        /// Static and shared by every popup; Init increments it, so it only grows.
        /// </summary>
        public  static           int   SortOrder           = 1;
        
        private          TextMeshPro _textMesh;
        private          Color    _textColor;
        
        private void Awake()
        {
            _textMesh = GetComponent<TextMeshPro>();
        }

        public    void Setup(Vector3 position, int value, bool isCriticalHit)
        {
            // A zero value shows nothing and leaves the object as it was.
            if (value == 0)
            {
                return;
            }
            Init(value, isCriticalHit);
            transform.position = position;
            gameObject.SetActive(true);
            StartCoroutine(StartMove());
        }
        
        private void Init(int value, bool isCriticalHit)
        {
            SortOrder++;
            _textMesh.sortingOrder = SortOrder;
            var damageString = Mathf.Abs(value).ToString();
            _textMesh.SetText(damageString, true);
            // Negative values are damage and positive ones are healing. The text shows the
            // absolute value, so -25 displays as 25 in the damage colour.
            if (value < 0)
            {
                if (isCriticalHit)
                {
                    _textMesh.fontSize = 5f;
                    _textMesh.color    = _criticalDamageColor;
                }
                else
                {
                    _textMesh.fontSize = 4f;
                    _textMesh.color    = _damageColor;
                }
            }
            else
            {
                _textMesh.fontSize = 4f;
                _textMesh.color    = _restoreColor;
            }

            _textColor = _textMesh.color;
        }

        private IEnumerator StartMove()
        {
            var currentShowTime = _showTime;
            // The popup rises one unit per second. After _showTime it loses alpha at _fadeoutSpeed
            // per second, so from alpha 1 it fades in about a third of a second. The loop exits
            // once alpha drops below zero.
            while (_textColor.a >= 0)
            {
                var deltaTime = Time.deltaTime;
                currentShowTime             -=  deltaTime;
                transform.position += Vector3.up * deltaTime;
                if (currentShowTime < 0)
                {
                    _textColor.a -= _fadeoutSpeed * deltaTime;
                    _textMesh.color =  _textColor;
                }
                yield return null;
            }
            GenericObjectPool<DamagePopup>.Instance.ReturnToPool(this);    
        }
    }
}
