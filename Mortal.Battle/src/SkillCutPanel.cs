/*
 * Plays a skill cut-in. Start hides the panel at launch. Show reactivates it, plays the Intro
 * animation, and runs the background transition and the delayed skill-name reveal in parallel. It
 * then types out the dialog while a realtime display timer runs, and finishes once both are done.
 * Hide resets every part so the next Show starts clean.
 */
using DG.Tweening;
using Mortal.Core;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

namespace Mortal.Battle
{
    public class SkillCutPanel : MonoBehaviour
    {
        readonly int _introState = Animator.StringToHash("Intro");
        readonly int _cutoff = Shader.PropertyToID("_Cutoff");

        [Header("物件參考")]
        [SerializeField, Label("Cut In 背景")] private CutoffPanel _cutInImage;
        [SerializeField, Label("技能名稱")] private GameObject _skillName;
        [SerializeField, Label("對話")] private SkillDialogPanel _skillDialog;

        [Header("設定")]
        [SerializeField, Label("技能名稱顯示延遲")] float _skillNameDelay = 0.25f;
        [SerializeField, Label("顯示等待時間")] float _displayTime = 2f;

        Animator _animator;

        void Awake()
        {
            // An Animator is required on the same GameObject for Show to play the intro.
            _animator = GetComponent<Animator>();
        }

        void Start()
        {
            Hide();
        }

        public void Hide()
        {
            // The fill is reset to 0 so the next transition starts from empty.
            _cutInImage.SetFillAmount(0f);
            _skillDialog.RemoveText();
            _skillName.SetActive(false);
            gameObject.SetActive(false);
        }

        public IEnumerator Show()
        {
            gameObject.SetActive(true);

            _animator.Play(_introState);

            // Both coroutines start before either is awaited, so they run together, and yielding
            // them in turn waits for the longer one.
            Coroutine coShow = StartCoroutine(_cutInImage.StartTransition(false));
            Coroutine showName = StartCoroutine(ShowName());
            yield return coShow;
            yield return showName;
            // The realtime wait is itself an enumerator, so it can run as a coroutine. Because it
            // starts before the dialog, the two overlap: with 2 s of display, a 3 s dialog ends
            // Show at 3 s and a 1 s dialog at 2 s.
            Coroutine display = StartCoroutine(new WaitForSecondsRealtime(_displayTime));

            Coroutine c = StartCoroutine(_skillDialog.Show());
            yield return c;
            yield return display;
        }

        IEnumerator ShowName()
        {
            // Realtime waits keep running while Time.timeScale is 0.
            yield return new WaitForSecondsRealtime(_skillNameDelay);
            _skillName.SetActive(true);
        }
    }
}
