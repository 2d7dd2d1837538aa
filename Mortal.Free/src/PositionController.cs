/*
 * Drives one clickable location on the free-roam map. Pointer events from its colliders and
 * keyboard or gamepad selection events feed the same enter, exit and click handlers. A click is
 * routed by priority: a pending main story, then the action-point check, then an active side
 * mission, then the location's own script. The side-story and activity paths lock the free
 * manager's input, show and deduct the action cost, transition the screen and load the story.
 * Manager singletons are cached in Start, so the handlers expect Start to have run before any
 * input arrives.
 */
using System.Collections;
using LegendOfMortalAccessibilityMod;
using Mortal.Core;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Mortal.Free
{
    /// <summary>
    /// Keyboard neighbours, hover effects and the data asset are wired in the inspector; state
    /// changes go through the shared free manager.
    /// </summary>
    public class PositionController : MonoBehaviour, IMoveHandler, ISelectHandler, IDeselectHandler, ISubmitHandler
    {
        [SerializeField, LabelAttribute("設定")]
        FreePositionData _positionData;

        [SerializeField, LabelAttribute("消耗行動文字")]
        Text _costActionText;

        [SerializeField, LabelAttribute("場所")]
        PositionType _position = PositionType.無;

        [SerializeField, LabelAttribute("進入音效")]
        SoundData _soundData;

        [SerializeField, LabelAttribute("Hover音效")]
        SoundData _hoverSoundData;

        [SerializeField, LabelAttribute("執行腳本")]
        string _scriptName = "";

        [SerializeField, LabelAttribute("消耗行動次數")]
        int _costAction = 1;

        [SerializeField, LabelAttribute("啟用中")]
        bool _active = true;

        [SerializeField, LabelAttribute("碰撞體集合")]
        PositionCollider[] _colliders;

        [SerializeField, LabelAttribute("訊息")]
        GameObject _tooltip;

        [SerializeField, LabelAttribute("Hover特效")]
        ParticleSystem _hoverParticle;

        // Free mode accessibility.
        [SerializeField]
        PositionController _selectedUp;
        [SerializeField]
        PositionController _selectedDown;
        [SerializeField]
        PositionController _selectedLeft;
        [SerializeField]
        PositionController _selectedRight;

        /// <summary>
        /// Only the latest coroutine started for a hover or no-action dialog is kept, so exit can
        /// stop it before the dialog shows.
        /// </summary>
        Coroutine _showDialogCoroutine;

        PlayerStatManagerData _gameStatManager;

        FreeManager _freeManager;

        MissionManagerData _missionsManager;

        SceneController _sceneController;

        [ButtonAttribute("測試隨機結果")]
        void TestRandomResult()
        {
            var randomResult = GetRandomResult();
            Debug.Log(string.Format("random value: {0}", randomResult));
        }

        void Awake()
        {
            // Subscribing in Awake lets the colliders forward events from the start.
            // ShowHover(false) hides the tooltip and particles, which needs _hoverParticle
            // assigned.
            InitColliderEvent();
            ShowHover(false);
        }

        void Start()
        {
            // Until these are cached, the click, enter and exit handlers would dereference null
            // managers.
            _gameStatManager = PlayerStatManagerData.Instance;
            _freeManager = FreeManager.Instance;
            _missionsManager = MissionManagerData.Instance;
            _sceneController = SceneController.Instance;

            UpdateStatus();
        }

        void UpdateStatus()
        {
            // The enabled state is read once here; UpdateStatus is called only from Start, so
            // later condition changes are not picked up.
            _active = _positionData.GetActiveConditionResult();

            if (_costActionText != null)
            {
                // The cost is put into the localized template, e.g. a cost of 1 fills the
                // template's placeholder with 1.
                string costActionValue = string.Format(LocalizationManager.Instance.LocaleResolver.GetString("System/CostAction"), _costAction);
                _costActionText.text = costActionValue;
            }
        }

        public void OnPositionClick()
        {
            // Clicks do nothing while the manager is busy with another action or the location is
            // disabled.
            if (IsActiveStatus() == false)
            {
                return;
            }

            // 是否有主線劇情
            if (_missionsManager.MainMissionStart && _missionsManager.MainMissionPosition != PositionType.無)
            {
                // 判斷往來場所
                if (_missionsManager.MainMissionPosition != _position)
                {
                    // The main story is at another location, so only an alert dialog is shown, at
                    // no action cost.
                    var missionDialogItem = _freeManager.GetAlertDialog();
                    if (missionDialogItem != null)
                    {
                        StartCoroutine(_freeManager.SayDialog(missionDialogItem.Portrait, missionDialogItem.Dialog));
                    }
                }
                else
                {
                    // 執行主線劇情
                    StartCoroutine(ExecuteMainStoryAction());
                }

                // Returning here means a pending main story blocks side missions and activities
                // everywhere, even when no alert dialog exists.
                return;
            }

            // 檢查行動次數
            if (HasActionPoint() == false)
            {
                // Kept in the field so leaving the location stops the dialog before it appears.
                _showDialogCoroutine = StartCoroutine(ShowNoActionDialog());
                return;
            }

            // 是否有副線劇情
            if (HasTriggerSubMissions())
            {
                // HasTriggerSubMissions has already stored the mission's start script as the story
                // to run.
                StartCoroutine(ExecuteSubStoryAction());
                return;
            }

            // 取得亂數結果
            float randomValue = GetRandomResult();

            // 先設置旗標
            _positionData.SetConditionFlag();

            // 取得劇本名稱
            _scriptName = _positionData.GetExecuteScript(randomValue);
            
            // With no script, nothing runs and no points are spent, but the flags set above still
            // stay applied.
            if(string.IsNullOrEmpty(_scriptName) == false)
            {
                // 執行行動 
                StartCoroutine(ExecuteActivityAction());
                return;
            }
            else
            {
                // Logs the location type so a location with no script can be traced.
                Debug.Log(string.Format("場所模式：{0}, 無腳本", _position));
            }
        }

        // 鍵盤
        public void SelectPosition()
        {
            // Selecting the object raises OnSelect, which runs the same path as a pointer
            // entering.
            EventSystem.current.SetSelectedGameObject(gameObject);
        }

        public void OnPositionEnter()
        {
            if (IsActiveStatus())
            {
                _freeManager.SetDialogNextLineFlag();
                SoundManager.Instance.PlaySound(_hoverSoundData.Key);

                ShowHover(true);

                // 顯示場所對話
                if (_missionsManager.MainMissionPosition != _position)
                {
                    // The location dialog is skipped at the main mission's location.
                    _showDialogCoroutine = StartCoroutine(ShowPositionDialog());
                }
            }
        }

        public void OnPositionExit()
        {
            if (IsActiveStatus())
            {
                _freeManager.SetDialogNextLineFlag();
                ShowHover(false);

                // Exit can come without a matching enter, so there may be no coroutine to stop.
                if (_showDialogCoroutine != null)
                {
                    StopCoroutine(_showDialogCoroutine);
                }
            }
        }

        bool IsActiveStatus()
        {
            if (_freeManager.IsProcessing == false && _active == true)
            {
                return true;
            }

            return false;
        }

        bool HasActionPoint()
        {
            // The final stat value must cover the cost, e.g. 1 point with cost 1 passes, 0 points
            // fails.
            int actionPoint = _gameStatManager.Stats.Get(GameStatType.行動次數).FinalValue;
            return actionPoint >= _costAction;
        }

        /// <summary>
        /// Main story path: input is locked and the screen changes, but no action points are
        /// deducted.
        /// </summary>
        IEnumerator ExecuteMainStoryAction()
        {
            PlaySound();

            _freeManager.SetHotKey(false);
            _freeManager.DisableButton();

            _freeManager.SetProcessing();

            // The one-second pause lets the entry sound play before the transition.
            yield return new WaitForSeconds(1F);

            yield return _freeManager.TransitionScreen();

            // 執行劇本
            _sceneController.LoadStory();
        }


        IEnumerator ExecuteSubStoryAction()
        {
            PlaySound();

            _freeManager.SetHotKey(false);
            _freeManager.DisableButton();

            _freeManager.SetProcessing();

            // 顯示消耗行動
            string costValueText = string.Format(LocalizationManager.Instance.LocaleResolver.GetString("System/CostAction"), _costAction);
            _freeManager.CreateFloatMessage(costValueText, transform.position);

            // The cost becomes a negative change, e.g. cost 1 gives -1.
            int value = _costAction * -1;
            yield return _freeManager.UpdateActionValue(value);

            yield return new WaitForSeconds(1F);

            yield return _freeManager.TransitionScreen();

            // 執行劇本
            _sceneController.LoadStory();
        }

        IEnumerator ExecuteActivityAction()
        {
            PlaySound();

            int value = _costAction * -1;

            _freeManager.SetHotKey(false);
            _freeManager.DisableButton();

            _freeManager.SetProcessing();

            // 顯示消耗行動
            string costValueText = string.Format(LocalizationManager.Instance.LocaleResolver.GetString("System/CostAction"), _costAction);
            _freeManager.CreateFloatMessage(costValueText, transform.position);

            // Records the location's script as the story before the points update and the story
            // load.
            PlayerStatManagerData.Instance.SetStoryScript(_scriptName);

            // 更新數值
            yield return _freeManager.UpdateActionValue(value);

            yield return new WaitForSeconds(1F);

            yield return _freeManager.TransitionScreen();

            // 執行劇本
            _sceneController.LoadStory();
        }

        IEnumerator ShowPositionDialog()
        {
            // A half-second hover delay; exiting sooner stops the coroutine, so no dialog shows.
            yield return new WaitForSeconds(0.5F);

            // The data asset returns the first matching conditional dialog or the default one.
            PositionDialogItem dialogItem = _positionData.GetDialog();
            StartCoroutine(_freeManager.SayDialog(dialogItem.Portrait, dialogItem.Dialog));
        }

        IEnumerator ShowNoActionDialog()
        {
            yield return new WaitForSeconds(0.5F);

            string dialog = "這會兒有些晚了，改日再說吧。";
            // Shown with the normal portrait whenever the player lacks the action points for this
            // location.
            StartCoroutine(_freeManager.SayDialog(PortraitType.平常, dialog));
        }

        /// <summary>
        /// Every collider in the set forwards its events to the same handlers, so any of them acts
        /// as this location.
        /// </summary>
        void InitColliderEvent()
        {
            foreach (PositionCollider cd in _colliders)
            {
                cd.OnClick += OnPositionClick;
                cd.OnEnter += OnPositionEnter;
                cd.OnExit += OnPositionExit;
            }
        }

        void ShowHover(bool show)
        {
            // The tooltip is optional, but the hover particle is used without a null check.
            if (_tooltip)
            {
                _tooltip.SetActive(show);
            }

            if (show)
            {
                _hoverParticle.Play();
            }
            else
            {
                _hoverParticle.Stop();
            }
        }

        bool HasTriggerSubMissions()
        {
            // 副線劇情
            if (_missionsManager.ActiveSubMissions != null)
            {
                // Takes the first active side mission at this location with a start script; others
                // are left for later visits.
                foreach (var kvp in _missionsManager.ActiveSubMissions)
                {
                    var missionData = kvp.Value;

                    if (missionData.Position == _position && string.IsNullOrEmpty(missionData.StartScript) == false)
                    {
                        // 設定劇本
                        PlayerStatManagerData.Instance.SetStoryScript(missionData.StartScript);

                        // Setting the script here is a side effect of a check, and the caller
                        // relies on it before loading the story.
                        return true;
                    }
                }
            }

            return false;
        }

        float GetRandomResult()
        {
            // The location type's enum value is the key for the manager's random value.
            int type = (int)_position;
            return FreeManager.Instance.GetRandomValue(type);
        }

        void PlaySound()
        {
            // 播放音效
            SoundManager.Instance.PlaySound(_soundData.Key);
        }

        // Accessibility support.
        public void OnSelect(BaseEventData eventData)
        {
            // Keyboard selection reuses the hover path, then tells the accessibility runtime which
            // location is focused.
            OnPositionEnter();
            AccessibilityRuntime.NotifySelection(this);
        }

        public void OnDeselect(BaseEventData eventData)
        {
            OnPositionExit();
        }

        public void OnMove(AxisEventData eventData)
        {
            // Each direction moves to its inspector-set neighbour; directions without one keep the
            // current selection.
            switch (eventData.moveDir)
            {
                case MoveDirection.Up:
                    ChangeSelectPosition(_selectedUp);
                    break;

                case MoveDirection.Down:
                    ChangeSelectPosition(_selectedDown);
                    break;

                case MoveDirection.Left:
                    ChangeSelectPosition(_selectedLeft);
                    break;

                case MoveDirection.Right:
                    ChangeSelectPosition(_selectedRight);
                    break;

                default:
                    break;
            }
        }

        void ChangeSelectPosition(PositionController position)
        {
            if (position == null)
            {
                return;
            }

            position.SelectPosition();
        }

        public void OnSubmit(BaseEventData eventData)
        {
            // Submit acts exactly like a pointer click.
            OnPositionClick();
        }
    }
}
