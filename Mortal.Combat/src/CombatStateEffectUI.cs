/*
 * Base class for status-effect icons in combat. Subclasses set Effect and override the Setup,
 * Cast, CastFinish and UpdateEffect hooks, whose defaults only wait one frame or do nothing. The
 * base supplies a punch shake and a hover tip showing the effect's localized description.
 */
using DG.Tweening;
using Mortal.Core;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Mortal.Combat
{
    public abstract class CombatStateEffectUI : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        #region Variables
        [SerializeField]
        private GameObject _root;
        [SerializeField] 
        private GameObject _hoverObject;
        [Header("物件")]
        [SerializeField,
            NaughtyAttributes.Label("Tip 面板")]
        private CommonPanel _tipPanel;
        [SerializeField,
            NaughtyAttributes.Label("Tip 文字")]
        private Text _tipText;


        [SerializeField]
        private Vector3 _punch = Vector3.zero;
        [SerializeField]
        private int _vibrato = 20;
        [SerializeField]
        private float _punchDuration = 0.5f;
        #endregion

        #region 屬性
        /// <summary>
        /// Only subclasses can assign this. OnPointerEnter reads it, so it must be set before the
        /// pointer can hover the icon, as CombatSupportStateUI does in Setup.
        /// </summary>
        public CombatStateEffect Effect { get; protected set; }
        public GameObject Root { get => _root; }
        #endregion

        #region LifeCycle
        private void Awake()
        {
            _hoverObject.SetActive(false);
        }
        #endregion

        #region Methods
        /// <summary>
        /// 設定
        /// </summary>
        public virtual IEnumerator Setup(CombatStateEffect effect)
        {
            // Yielding null makes the default a coroutine that finishes after one frame.
            yield return null;
        }

        /// <summary>
        /// 放招式
        /// </summary>
        public virtual IEnumerator Cast()
        {
            yield return null;
        }

        /// <summary>
        /// 放招式結束
        /// </summary>
        public virtual IEnumerator CastFinish()
        {
            yield return null;
        }

        /// <summary>
        /// 更新資料
        /// </summary>
        public virtual void UpdateEffect()
        {
          
        }

        public void SetTipText(string text)
        {
            _tipText.text = text;
        }

        public IEnumerator Punch()
        {
            // Waits for the DOTween punch to finish, so a caller that yields this continues only
            // once the shake ends.
            yield return transform.DOPunchPosition(_punch, _punchDuration, _vibrato).WaitForCompletion();
        }
        #endregion

        #region IPointer
        public void OnPointerEnter(PointerEventData eventData)
        {
            _hoverObject.SetActive(true);
            var localeResolver = LocalizationManager.Instance.LocaleResolver;
            // The tip text is read from localization again on every hover, so it follows the
            // current Effect and locale.
            string keyTemplate = Effect.GetDescKey();
            string desc = localeResolver.GetString(keyTemplate);
            _tipText.text = desc;
            _tipPanel.Show(true);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            _hoverObject.SetActive(false);
            _tipPanel.Show(false);
        }

        #endregion
    }
}
