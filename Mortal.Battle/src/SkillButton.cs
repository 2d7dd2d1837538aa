/*
 * Handles one skill slot. Pressing its input action casts the skill through SkillManager, then
 * starts a cooldown. Update counts the cooldown down, but only while CanProcess holds, so pause,
 * events, game over and the not-ready state freeze the timer. Setup loads a skill and starts it in
 * cooldown, while DisableSkill hides the slot and blocks both casting and the cooldown. The key
 * label comes from the action's Keyboard&Mouse binding.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using NaughtyAttributes;
using Mortal.Core;

namespace Mortal.Battle
{
/// <summary>
/// 技能按鈕的邏輯
/// </summary>
    public class SkillButton : MonoBehaviour
    {
        [SerializeField, Label("是否啟用")] bool _active = true;           
        [Header("物件參考")]
        [SerializeField, Label("冷卻")] Image _progressImage;
        [SerializeField, Label("全滿")] GameObject _full;
        [SerializeField, Label("正常圖示")] Image _iconImage;
        [SerializeField, Label("冷卻圖示")] Image _iconDisableImage;        

        [Header("設定")]
        [SerializeField, Label("資料")] BattleSkillData _data;
        [SerializeField, Label("冷卻時間"), MinValue(0)] float _cooldownTime = 5f;
        [SerializeField] InputActionAsset _inputActionAsset;
        [SerializeField, Label("指令輸入名稱")] string _inputActionPath = "";
        [SerializeField] GameObject _hotKey;
        [SerializeField] Text _keyText;

        private bool _isCoolDown;
        private float _currentCooldownTime;
        private GameLevelManager _levelManager;
        private SkillManager _skillManager;
        private InputAction _inputAction;
        private PlayerInputController _playerInputController;

        private void Awake()
        {
            // Resolves _inputAction here, which OnEnable needs before it can subscribe.
            UpdateKeyInfo();

            _playerInputController = FindObjectOfType<PlayerInputController>();
        }

        private void Start()
        {
            _levelManager = GameLevelManager.Instance;
            _skillManager = SkillManager.Instance;
        }

        private void OnEnable() 
        {
            _inputAction.performed += InputActionTriggered;
            // The managers are fetched here as well as in Start, because the first OnEnable runs
            // before Start.
            _levelManager = GameLevelManager.Instance;
            _skillManager = SkillManager.Instance;
            OnInputControlSchemeChange(_playerInputController.ControlSchemeType);
        }

        private void OnDisable()
        {
            _inputAction.performed -= InputActionTriggered;
            _levelManager = null;
            _skillManager = null;
        }

        /// <summary>
        /// 執行冷卻計算
        /// </summary>
        private void Update()
        {
            // While CanProcess is false, the remaining time does not go down.
            if(CanProcess() && _isCoolDown)
            {
                if(_currentCooldownTime > 0)
                {
                    _currentCooldownTime -= Time.deltaTime;

                    // The fill is the elapsed fraction of the cooldown. For example, 2 s left of 5
                    // gives 1 - 2 / 5 = 0.6.
                    var pct = 1 - (_currentCooldownTime / _cooldownTime);
                    _progressImage.fillAmount = pct;
                }
                else
                {
                    // The cooldown ends on the first frame that finds the remaining time at or
                    // below zero. A cooldown of 0 ends here without the division ever running.
                    _isCoolDown = false;
                    _full.SetActive(true);
                    _progressImage.gameObject.SetActive(false);

                    SetNormalIcon(true);
                }
            }
        }

        public void OnInputControlSchemeChange(int type)
        {
            // A scheme value of 1 hides the key hint; any other value shows it.
            if(type == 1)
            {
                _hotKey.SetActive(false);
            }
            else
            {
                _hotKey.SetActive(true);
            }
        }

        public void UpdateKeyInfo()
        {
            _inputAction = _inputActionAsset.FindAction(_inputActionPath);

            // Needs the action to have a binding in the Keyboard&Mouse group, because the returned
            // index is used directly.
            int index = _inputAction.GetBindingIndex(group: "Keyboard&Mouse");
            _keyText.text = _inputAction.bindings[index].ToDisplayString(InputBinding.DisplayStringOptions.DontOmitDevice);
        }

        /// <summary>
        /// 判斷是否可以執行
        /// </summary>
        /// <returns></returns>
        private bool CanProcess()
        {
            // Each of these conditions must hold. Casting and the cooldown countdown both depend
            // on this check.
            return !_levelManager.IsPause && 
                _levelManager.IsReady && 
                !_levelManager.IsGameOver && 
                !_levelManager.IsEventPlaying && 
                _active;
        }

        private void InputActionTriggered(InputAction.CallbackContext obj)
        {
            if(CanProcess())
            {
                // A press during the cooldown is ignored, and the timer is not reset.
                if(!_isCoolDown) 
                {
                    Debug.Log("Trigger Skill");
                    _skillManager.CastSkill(_data.Key);
                    CoolDownSkill();
                }
            }
        }
        
        public void Setup(BattleSkillData data)
        {
            _data = data;
            // The cooldown length comes from the data and replaces the value set in the Inspector.
            _cooldownTime = data.CoolDownTime;

            _active = true;

            _iconImage.sprite = data.Icon;
            _iconDisableImage.sprite = data.Icon; 

            // A newly set skill starts cooling down, so it cannot be cast right away.
            CoolDownSkill();
        }

        public void DisableSkill()
        {
            // With _active false, CanProcess fails, so both casting and the countdown stop.
            _active = false;

            _full.SetActive(false);
            _progressImage.fillAmount = 0f;

            _iconImage.gameObject.SetActive(false);
            _iconDisableImage.gameObject.SetActive(false);
        }

        private void SetNormalIcon(bool active)
        {
            _iconImage.gameObject.SetActive(active);
            _iconDisableImage.gameObject.SetActive(!active);
        }

        private void CoolDownSkill()
        {
            _isCoolDown = true;
            _full.SetActive(false);
            _progressImage.gameObject.SetActive(true);

            _progressImage.fillAmount = 0f;
            _currentCooldownTime = _cooldownTime;

            SetNormalIcon(false);
        }

    }
}
