/*
 * Plays a character introduction card for a relationship character. Show parses the key into a
 * RelationshipStatType and uses the mode to decide whether to play. ShowCharacterIntro opens the
 * CommonPanel and starts two coroutines side by side. TransitionIntro wipes in the frame and
 * brush, then types out the localized title, name and intro. TransitionAvatar loads the portrait,
 * pulses a glow on a private material copy and slides two background copies left. The card stays
 * open until the close button sets _pressClose, which also stops the running transitions.
 */
using System.Collections;
using DG.Tweening;
using Mortal.Core;
using NaughtyAttributes;
using OBB.Framework;
using UnityEngine;
using UnityEngine.UI;
using LegendOfMortalAccessibilityMod;

namespace Mortal.Core
{
    public class CharacterIntroPanel : MonoBehaviour
    {
        [Header("物件參考")]
        [SerializeField]
        private CommonPanel _commonPanel;

        [SerializeField, Label("立繪")]
        private Image _avatarImage;

        [SerializeField, Label("立繪背景1")]
        private Image _avatarImageBack1;

        [SerializeField, Label("立繪背景2")]
        private Image _avatarImageBack2;

        [SerializeField, Label("外框")]
        private Image _frameImage;

        [SerializeField, Label("筆刷")]
        private Image _brushImage;

        [SerializeField, Label("頭銜")]
        private Text _titleText;

        [SerializeField, Label("姓名")]
        private TMPro.TextMeshProUGUI _nameText;

        [SerializeField, Label("介紹")]
        private Text _introText;

        [SerializeField, Label("倒數")]
        private Text _countText;

        [SerializeField, Label("繼續按鈕")]
        private Button _continueButton;

        [SerializeField, Label("繼續")]
        private GameObject _continue;

        [SerializeField, Label("關閉")]
        private Button _closeButton;

        /// <summary>
        /// Per-instance copy of the portrait material, created in Awake so glow changes do not
        /// reach other images sharing the original. This component owns the copy and destroys it in
        /// OnDestroy.
        /// </summary>
        private Material _avatarMat;
        /// <summary>
        /// Add colour read from the material copy in Awake. The glow starts from this colour and
        /// returns to it.
        /// </summary>
        private Color _originMatAddColor;
        /// <summary>
        /// Shader property IDs are cached once, so the per-frame SetColor calls avoid string
        /// lookups.
        /// </summary>
        private readonly int _cutoff = Shader.PropertyToID("_Cutoff");
        private readonly int _addColor = Shader.PropertyToID("_AddColor");

        /// <summary>
        /// Key of the last intro played. ShowCharacterIntro sets it and the inspector test button
        /// reuses it.
        /// </summary>
        private string _currentKey;

        [Header("設定")]
        [SerializeField, Label("倒數秒數")]
        private int _countDown = 3;

        [SerializeField, Label("轉場速度")]
        private float _transitionSpeed = 1f;

        [SerializeField, ColorUsage(true, true), Label("人物發光顏色")]
        private Color _avatarAddColor = Color.white;

        [SerializeField, Label("人物發光秒數")]
        private float _avatarAddColorTime1 = 0.5f;

        [SerializeField, Label("人物復原秒數")]
        private float _avatarAddColorTime2 = 1f;

        [SerializeField, Label("立繪背景移動秒數")]
        private float _avatarBackMoveTime = 1f;

        [SerializeField, Label("立繪背景移動速度1")]
        private float _avatarBackMoveSpeed1 = 2f;

        [SerializeField, Label("立繪背景移動速度2")]
        private float _avatarBackMoveSpeed2 = 2f;

        /// <summary>
        /// Set by the close button. ShowCharacterIntro waits on it, and Show clears it before each
        /// run.
        /// </summary>
        private bool _pressClose;

        /// <summary>
        /// Inspector button that replays Show with _currentKey in mode 0.
        /// </summary>
        [Button("測試")]
        private void TestShow()
        {
            StartCoroutine(Show(_currentKey));
        }

        private void Awake()
        {
            // The copy is made here, before any intro runs, because TransitionAvatar writes
            // _AddColor into it every frame.
            _avatarMat = Instantiate(_avatarImage.material);
            _closeButton.onClick.AddListener(CloseButtonClick);
            _originMatAddColor = _avatarMat.GetColor(_addColor);
        }

        private void OnDestroy()
        {
            // Frees the material copy made in Awake, which this component owns.
            Destroy(_avatarMat);
        }

        /// <summary>
        /// Defaults to mode 0.
        /// </summary>
        public IEnumerator Show(string key)
        {
            yield return Show(key, 0);
        }

        public IEnumerator Show(string key, int mode)
        {
            // Cleared first so a close click left over from an earlier intro does not end this one
            // at once.
            _pressClose = false;
            // A key that does not parse to a RelationshipStatType skips the intro and only waits
            // one frame.
            if (OBB.Framework.Utils.EnumUtils.TryParseByStringValue(key, out RelationshipStatType type))
            {
                var stat = PlayerStatManagerData.Instance.Relationships.Get(type);
                // Mode 0 plays only while the relationship stat is inactive and then activates it,
                // so a second call with the same key yields one frame and shows nothing. Mode 1
                // plays on every call. Any other mode ends without yielding.
                if (mode == 0)
                {
                    //第一次見面
                    if (!stat.Active)
                    {
                        // The stat is activated before the intro plays, so it counts as active
                        // even if the intro is closed early.
                        stat.SetActive(true);
                        yield return ShowCharacterIntro(key, type);
                        yield break;
                    }
                    yield return null;
                }
                else if (mode == 1)
                {
                    //每次見面
                    yield return ShowCharacterIntro(key, type);
                    yield break;
                }
            }
            else
            {
                yield return null;
            }
        }

        private IEnumerator ShowCharacterIntro(string key, RelationshipStatType type)
        {
            _currentKey = key;
            // Opens the panel with its open events; the Show(false) call at the end raises the
            // close events.
            _commonPanel.Show(true);
            LegendOfMortalAccessibilityMod.AccessibilityRuntime.NotifyCharacterIntroShown(this);
            //初始化按鈕、倒數
            _continue.SetActive(false);
            _countText.gameObject.SetActive(true);
            _continueButton.gameObject.SetActive(false);

            //開始轉場
            StartCoroutine(TransitionIntro(key));
            // Both transitions run on this component in parallel and nothing awaits them. Only the
            // close click ends the intro, so it can close before they finish.
            StartCoroutine(TransitionAvatar(type));

            //等待關閉按鈕按下
            yield return new WaitUntil(() => _pressClose);
            // Runs once CloseButtonClick has set _pressClose.
            _commonPanel.Show(false);
        }

        /// <summary>
        /// Resets the fill to 0 and tweens fillAmount to 1 over _transitionSpeed seconds, so a
        /// larger value gives a slower wipe; a value of 1 takes one second.
        /// </summary>
        private IEnumerator TransitionCutoff(Image image)
        {
            image.fillAmount = 0;
            yield return image.DOFillAmount(1, _transitionSpeed).WaitForCompletion();
        }

        private IEnumerator TransitionIntro(string key)
        {
            // Title, name and intro are looked up under CharacterTitle/, Character/ and
            // CharacterIntro0/ followed by the key.
            var m = LocalizationManager.Instance.LocaleResolver;
            var title = m.GetString($"CharacterTitle/{key}");
            var name = m.GetString($"Character/{key}");
            var intro = m.GetString($"CharacterIntro0/{key}");
            // Text from an earlier intro is cleared before the wipes start.
            _titleText.text = "";
            _nameText.text = "";
            _introText.text = "";
            //主角使用當前頭銜
            if (title == "{title}")
            {
                // A title equal to the {title} placeholder is replaced by the localized string
                // under PlayerInfo/Title/ for the player's current GameStatType.稱號 value. Only a
                // non-empty lookup replaces it.
                var currentTitle = PlayerStatManagerData.Instance.Stats.Get(GameStatType.稱號).Value;
                var currentTitleKey = LocalizationManager.Instance.LocaleResolver.GetString($"PlayerInfo/Title/{currentTitle}");
                if (!string.IsNullOrEmpty(currentTitleKey))
                {
                    title = currentTitleKey;
                }
            }

            //框框轉場
            var frameTrans = StartCoroutine(TransitionCutoff(_frameImage));
            //筆刷轉場
            var brushTrans = StartCoroutine(TransitionCutoff(_brushImage));
            // Both wipes started together, so yielding on each in turn waits for the slower one
            // before any text appears.
            yield return frameTrans;
            yield return brushTrans;

            //倒數
            _countText.text = _countDown.ToString();

            //字出現
            if (!string.IsNullOrEmpty(title))
            {
                // Text is typed one character per frame: title, then name, then intro. A
                // 5-character title, 3-character name and 40-character intro take 48 frames. An
                // empty title or intro is skipped.
                foreach (var t in title)
                {
                    _titleText.text += t.ToString();
                    yield return null;
                }
            }

            foreach (var n in name)
            {
                _nameText.text += n.ToString();
                yield return null;
            }

            if (!string.IsNullOrEmpty(intro))
            {
                foreach (var i in intro)
                {
                    _introText.text += i.ToString();
                    yield return null;
                }
            }
        }

        private IEnumerator TransitionAvatar(RelationshipStatType type)
        {
            //立繪發光
            var spr = PlayerStatManagerData.Instance.Relationships.Get(type).AvatarReference.LoadSync();
            // The portrait is loaded synchronously from the relationship's AvatarReference and
            // shared by the main image and both background copies.
            _avatarImage.sprite = spr;
            _avatarImageBack1.sprite = spr;
            _avatarImageBack2.sprite = spr;

            //立繪背景初始化位置
            var backPosition = new Vector3(0, 0, 0);
            // Both backgrounds are reset to the local origin on each run, so the slide always
            // starts at x = 0.
            _avatarImageBack1.transform.localPosition = backPosition;
            _avatarImageBack2.transform.localPosition = backPosition;
            // Phase one lerps the add colour from its original value to _avatarAddColor over
            // _avatarAddColorTime1 seconds. With 0.5 s and 0.2 s frames, the factor runs 0.4, 0.8,
            // then 1.2 clamped to 1.
            float time = 0f;
            while (time < _avatarAddColorTime1)
            {
                float deltaTime = Time.deltaTime;
                time += deltaTime;
                var color = Color.Lerp(_originMatAddColor, _avatarAddColor, Mathf.Clamp01(time / _avatarAddColorTime1));
                _avatarMat.SetColor(_addColor, color);
                _avatarImage.material = _avatarMat;
                yield return null;
            }

            // Sets the peak colour directly, which also covers a zero duration where the loop
            // never runs.
            _avatarMat.SetColor(_addColor, _avatarAddColor);
            _avatarImage.material = _avatarMat;
            time = 0f;
            // Phase two lerps from the peak back to the original over _avatarAddColorTime2
            // seconds. The lines after the loop then set the original colour exactly.
            while (time < _avatarAddColorTime2)
            {
                float deltaTime = Time.deltaTime;
                time += deltaTime;
                var color = Color.Lerp(_avatarAddColor, _originMatAddColor, Mathf.Clamp01(time / _avatarAddColorTime2));
                _avatarMat.SetColor(_addColor, color);
                _avatarImage.material = _avatarMat;
                yield return null;
            }
            _avatarMat.SetColor(_addColor, _originMatAddColor);
            _avatarImage.material = _avatarMat;

            //立繪背景移動
            var backPosition1 = _avatarImageBack1.transform.localPosition;
            var backPosition2 = _avatarImageBack2.transform.localPosition;
            time = 0f;
            // Slides both backgrounds left at their own speeds, in local units per second, for
            // _avatarBackMoveTime. With the defaults of speed 2 for 1 s, each moves about 2 units,
            // slightly more if the last frame runs past the time.
            while (time < _avatarBackMoveTime)
            {
                var deltaTime = Time.deltaTime;
                time += deltaTime;
                backPosition1.x -= deltaTime * _avatarBackMoveSpeed1;
                _avatarImageBack1.transform.localPosition = backPosition1;
                backPosition2.x -= deltaTime * _avatarBackMoveSpeed2;
                _avatarImageBack2.transform.localPosition = backPosition2;
                yield return null;
            }
        }

        private void CloseButtonClick()
        {
            // Stops every coroutine started on this component, including both transitions, so
            // typing and glow halt where they are. It then sets the flag that ShowCharacterIntro
            // waits for.
            StopAllCoroutines();
            _pressClose = true;
        }
    }
}
