/*
 * Plays a skill cut-in on this panel. Show activates it, plays the Intro animator state, runs the
 * cut-in transition and a delayed name reveal together, then runs the dialog alongside a real-time
 * timer and ends when both finish. Hide resets the fill, dialog text and name and deactivates the
 * object, and Start calls it so the panel begins hidden.
 */
using DG.Tweening;
using MortalGame = Mortal.Core; 
using System.Collections;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using NaughtyAttributes;

namespace Mortal.Battle
{
    public class SkillCutPanel : MonoBehaviour
    {
        #region Resolve Param

        private readonly int _introState = Animator.StringToHash("Intro");
        private readonly int _cutoff = Shader.PropertyToID("_Cutoff");

        #endregion

        #region Inspector

        #region 物件參考
        
        [Header("物件參考")]
        [SerializeField, Label("Cut In 背景")]
        private MortalGame.CutoffPanel _cutInImage = null;
        
        [SerializeField, Label("技能名稱")]
        private GameObject _skillName = null;
        
        [SerializeField, Label("對話")]
        private SkillDialogPanel _skillDialog = null;
        #endregion

        #region 設定
        
        [Header("設定")]
        [SerializeField, Label("技能名稱顯示延遲")]
        private float _skillNameDelay = 0.25f;
        
        [SerializeField, Label("顯示等待時間")]
        private float _displayTime = 2f;
        
        #endregion

        #endregion

        #region Variable

        private Animator _animator = null;

        #endregion

        #region Unity Event Function

        private void Awake()
        {
            // Cached here because Show plays states on it, so Awake must run before Show is
            // called.
            _animator = GetComponent<Animator>();
        }

        private void Start()
        {
            Hide();
        }

        #endregion

        #region Public

        public void Hide()
        {
            _cutInImage.SetFillAmount(0);
            _skillDialog.RemoveText();
            _skillName.SetActive(false);
            // Deactivating the GameObject also stops coroutines running on this component, so
            // calling Hide during Show ends the sequence.
            gameObject.SetActive(false);
        }

        public IEnumerator Show()
        {
            gameObject.SetActive(true);
            _animator.Play(_introState);
            
            // Both coroutines start before either is awaited, so they overlap; with the default
            // 0.25 delay the name appears while the transition may still be running.
            var cut = StartCoroutine(_cutInImage.StartTransition(false));
            var showName = StartCoroutine(ShowName());
            
            yield return cut;
            yield return showName;

            // Real-time wait ignores Time.timeScale, so the whole step lasts the longer of the
            // dialog and _displayTime, e.g. at least 2 seconds by default.
            var display = StartCoroutine(new WaitForSecondsRealtime(_displayTime));
            var dialog = StartCoroutine(_skillDialog.Show());
            
            yield return dialog;
            yield return display;
        }

        #endregion

        #region Private
        
        private IEnumerator ShowName()
        {
            yield return new WaitForSecondsRealtime(_skillNameDelay);
            _skillName.SetActive(true);
        }

        #endregion
    }
}
