/*
 * Fills a character status screen from a CombatActionController's stat data. Setup stores the
 * controller, writes the name and title, and loads the avatar sprite through Addressables.
 * OnPanelOpen must follow, since it reads the stored controller to refresh combat numbers, the
 * six-stat radar, resource bars, personality sliders and the skill list, then resets the tab
 * panels and the default toggle. The radar uses two polygons, one for values up to 100 and one for
 * the part above 100. Skill entries are toggles in a group, and OnSkillTextSelected shows the
 * localized description for a chosen skill key.
 */
using TMPro;
using System.Text;
using NaughtyAttributes;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Mortal.Core;

namespace Mortal.Combat
{
    public class CombatCharacterStatusUI : MonoBehaviour
    {
        [SerializeField] Toggle _defaultToggle = null;
        /// <summary>
        /// Tab panels. OnPanelOpen shows only the first, so at least one must be assigned.
        /// </summary>
        [SerializeField]
        CommonPanel[] _panels = null;


        [SerializeField, Label("立繪")] Image _avatar = null;
        [SerializeField, Label("名字")] TextMeshProUGUI _nameText = null;
        [SerializeField, Label("頭銜")] Text _titleText = null;


        [SerializeField, Label("技能Prefab")] GameObject _skillPrefab = null;
        [SerializeField, Label("技能清單")] ToggleGroup _skillToggleGroup = null;
        [SerializeField, Label("技能描述")] Text _skillDescText = null;
        [SerializeField, Label("空白技能文字")] GameObject _emptySkillText = null;

        [Header("屬性雷達")]
        [SerializeField, Label("雷達圖")] UIPolygon _statRadar = null;
        [SerializeField, Label("雷達圖2")] UIPolygon _statRadar2 = null;
        [SerializeField, Label("體力")] Text _strValue = null;
        [SerializeField, Label("內力")] Text _staminaValue = null;
        [SerializeField, Label("拳掌")] Text _fistValue = null;
        [SerializeField, Label("暗器")] Text _weaponValue = null;
        [SerializeField, Label("刀劍")] Text _swordValue = null;
        [SerializeField, Label("輕功")] Text _dexValue = null;

        [Header("數值加成文字樣式"), SerializeField, Label("提升")] private Color _statUpColor = Color.white;
        [SerializeField, Label("正常")] private Color _statNormalColor = Color.white;
        [SerializeField, Label("下降")] private Color _statDownColor = Color.white;

        [Header("決鬥數值")]
        [SerializeField, Label("攻擊")] Text _attackValue = null;
        [SerializeField, Label("防禦")] Text _defenceValue = null;
        [SerializeField, Label("絕招")] Text _ultimateValue = null;
        [SerializeField, Label("爆發")] Text _attackDiceValue = null;
        [SerializeField, Label("暗器威力")] Text _weaponAttackValue = null;
        [SerializeField, Label("暗器爆發")] Text _weaponDiceValue = null;

        [Header("屬性")]
        [SerializeField, Label("HP")] CombatBarValue _hpValue = null;
        [SerializeField, Label("MP")] CombatBarValue _mpValue = null;
        [SerializeField, Label("毒藥")] CombatBarValue _poisonValue = null;
        [SerializeField, Label("麻痺")] CombatBarValue _paralyzedValue = null;
        [SerializeField, Label("抗毒")] CombatBarValue _poisonResistValue = null;
        [SerializeField, Label("抗麻")] CombatBarValue _paralyzedResistValue = null;
        [SerializeField, Label("嘴力")] CombatBarValue _talkValue = null;

        [Header("兩極屬性")]
        [SerializeField, Label("性情")] CombatSliderValue _dispositionValue = null;
        [SerializeField, Label("處世")] CombatSliderValue _behaviorValue = null;
        [SerializeField, Label("道德")] CombatSliderValue _karmaValue = null;
        [SerializeField, Label("修養")] CombatSliderValue _trainingValue = null;
        [SerializeField, Label("內功")] CombatSliderValue _internalValue = null;

        [System.Serializable]
        class CombatBarValue
        {
            public Image Progress;
            public Text Value;
        }

        [System.Serializable]
        class CombatSliderValue
        {
            public Slider Progress;
            public Text Text;
        }

        CombatActionController _actionController;
        /// <summary>
        /// Every stat read goes through the controller stored by Setup, so none of the update
        /// methods work before Setup has run.
        /// </summary>
        CombatStatController Stat => _actionController.Stat;

        /// <summary>
        /// Kept for the component's lifetime so the loaded avatar sprite stays available. It is
        /// released in OnDestroy, or right away in Setup when loading fails.
        /// </summary>
        AsyncOperationHandle<Sprite> _operationHandle;

        private void OnDestroy()
        {
            // Skips a handle that was never created or was already released in Setup's failure
            // branch.
            if (_operationHandle.IsValid())
                Addressables.Release(_operationHandle);
        }

        public IEnumerator Setup(CombatActionController controller)
        {
            //資料
            _actionController = controller;

            //設置
            _nameText.text = Stat.CharacterName;
            _titleText.text = Stat.CharacterTitle;

            //圖片
            string key = Stat.Data.AvatarAddressKey;
            _operationHandle = Addressables.LoadAssetAsync<Sprite>(key);
            // Yields only while the load is still running.
            if (!_operationHandle.IsDone)
                yield return _operationHandle;
            // On failure, the avatar keeps whatever sprite it already had.
            if (_operationHandle.Status == AsyncOperationStatus.Succeeded)
            {
                _avatar.sprite = _operationHandle.Result;
            }
            else
            {
                //找不到圖片
                Debug.LogWarning("圖片 " + key + " 未定義");

                //取消圖片
                Addressables.Release(_operationHandle);
            }
        }

        /// <summary>
        /// 面板開起 UI 設置更新
        /// </summary>
        public void OnPanelOpen()
        {
            // 更新戰鬥狀態
            UpdateCombatStat();
            // 更新屬性雷達
            UpdateRadarStat();
            // 更新屬性
            UpdateProperty();
            // 更新技能
            UpdateSkill();

            // 更新面板
            foreach (CommonPanel panel in _panels)
            {
                // All panels are hidden before the first is shown, so a tab left open last time
                // doesn't stay visible.
                panel.Show(false);
            }
            _panels[0].Show(true);

            // 設置第一個選項
            _defaultToggle.isOn = true;
            // Invoked by hand because setting isOn to a value it already has doesn't raise
            // onValueChanged, and the listeners must run every time the panel opens.
            _defaultToggle.onValueChanged.Invoke(true);
        }

        /// <summary>
        /// 選擇技能
        /// </summary>
        /// <param name="key"></param>
        public void OnSkillTextSelected(string key)
        {
            // A null or empty key clears and hides the description box.
            if (string.IsNullOrEmpty(key))
            {
                _skillDescText.text = "";
                _skillDescText.gameObject.SetActive(false);
                return;
            }

            _skillDescText.text = Mortal.Core.LocalizationManager.Instance.LocaleResolver.GetString(key);
            _skillDescText.gameObject.SetActive(true);
        }

        /// <summary>
        /// 更新技能
        /// </summary>
        private void UpdateSkill()
        {
            // 清除可用技能
            foreach (Transform t in _skillToggleGroup.transform)
            {
                // Destroyed entries leave at the end of the frame, so they stay in the child list
                // until then.
                Destroy(t.gameObject);
            }

            // 依照順序排序
            var talentItems = Stat.Data.TalentItems.OrderBy(x => x.Data.Priority);

            // 設定是否開啟空白字
            foreach (var talentItem in talentItems)
            {
                // talentItems is an ordered LINQ query, so it is sorted and enumerated again in
                // each of the two loops. The empty-skill text is only ever hidden here, once any
                // talent has a level above zero.
                if (talentItem.Level > 0)
                {
                    _emptySkillText.SetActive(false);
                }
            }

            // 依照順序產生
            foreach (var talentItem in talentItems)
            {
                // 關鍵字串
                string key = talentItem.Data.CombatSkillKey;
                // 含等級
                if (talentItem.Data.DisplayLevel)
                {
                    // A talent with key K at level 3 becomes K_3, and ExistEffect checks this full
                    // key.
                    key += $"_{talentItem.Level}";
                }
                // 該天賦有效 且 戰鬥系統中有效
                if (talentItem.Level > 0 && _actionController.ExistEffect(key))
                {
                    // Only talents with a level above zero and a key the controller recognizes get
                    // an entry; others are skipped without notice.
                    GameObject item = Instantiate(_skillPrefab, _skillToggleGroup.transform);
                    item.GetComponent<Toggle>().group = _skillToggleGroup;
                    item.GetComponent<CombatSkillTextPanel>().Setup(talentItem.Data, talentItem.Level);
                }
            }

            // The description stays hidden until a skill is chosen.
            _skillDescText.gameObject.SetActive(false);
        }

        /// <summary>
        /// 更新戰鬥狀態
        /// </summary>
        private void UpdateCombatStat()
        {
            //攻擊中傷害
            int attackNumber = _actionController.GetAttackBaseDamage();
            _attackValue.text = attackNumber.ToString();

            //防禦
            CombatStatItem def = _actionController.Stat.Defence;
            _defenceValue.text = def.FinalValue.ToString();

            //絕招中傷害
            int ultiNumber = _actionController.GetUltimateBaseDamage();
            _ultimateValue.text = ultiNumber.ToString();

            //攻擊擲出骰子數
            int attackDice = Stat.AttackDiceAddition.FinalValue + Stat.AddDice.Attack;
            // The shown attack dice are the final attack-dice stat plus the extra attack dice from
            // AddDice. The weapon dice below add to the controller's base value the same way.
            _attackDiceValue.text = attackDice.ToString();

            //暗器骰子數
            int wDice = _actionController.GetWeaponBaseDice() + Stat.AddDice.Weapon;
            _weaponDiceValue.text = wDice.ToString();

            //暗器傷害
            int wNum = _actionController.GetWeaponBaseDamage();
            _weaponAttackValue.text = wNum.ToString();
        }

        //======= 雷達數值
        // 體力
        // 內力
        // 拳掌
        // 暗器
        // 刀劍
        // 輕功
        private void UpdateRadarStat()
        {
            // The text values show the full final value, colored by whether modifiers raise or
            // lower the stat. Only the radar is capped.
            SetProperyStat(Stat.Strength, _strValue);
            SetProperyStat(Stat.Dexterity, _dexValue);
            SetProperyStat(Stat.Sword, _swordValue);
            SetProperyStat(Stat.MartialWeapon, _weaponValue);
            SetProperyStat(Stat.Fist, _fistValue);
            SetProperyStat(Stat.Stamina, _staminaValue);

            //設定上限100
            int max = 100;

            //設置雷達值
            SetRadarStat(Stat.Strength.FinalValue, _statRadar, max, 0);
            SetRadarStat(Stat.Dexterity.FinalValue, _statRadar, max, 1);
            SetRadarStat(Stat.Sword.FinalValue, _statRadar, max, 2);
            SetRadarStat(Stat.MartialWeapon.FinalValue, _statRadar, max, 3);
            SetRadarStat(Stat.Fist.FinalValue, _statRadar, max, 4);
            SetRadarStat(Stat.Stamina.FinalValue, _statRadar, max, 5);
            // The indices 0–5 set which radar corner each stat takes, and the second radar uses
            // the same order.
            FixRadarMinValue(_statRadar, 0.02f);

            // 超過上限的部分
            SetRadarStat(Stat.Strength.FinalValue - max, _statRadar2, max, 0);
            SetRadarStat(Stat.Dexterity.FinalValue - max, _statRadar2, max, 1);
            SetRadarStat(Stat.Sword.FinalValue - max, _statRadar2, max, 2);
            SetRadarStat(Stat.MartialWeapon.FinalValue - max, _statRadar2, max, 3);
            SetRadarStat(Stat.Fist.FinalValue - max, _statRadar2, max, 4);
            SetRadarStat(Stat.Stamina.FinalValue - max, _statRadar2, max, 5);
            FixRadarMinValue(_statRadar2, 0.02f);

            // The polygons are redrawn in DelayDrawRadar after a short delay, not right away.
            StartCoroutine(DelayDrawRadar());
        }

        /// <summary>
        /// 設置屬性數值
        /// </summary>
        /// <param name="statItem"></param>
        /// <param name="textComponent"></param>
        private void SetProperyStat(CombatStatItem statItem, Text textComponent)
        {
            // 數值
            int value = statItem.FinalValue;
            // 增減數值
            int modifyValue = statItem.ModifyValue;

            //文字
            textComponent.text = value.ToString();
            // 顏色
            textComponent.color = GetStatColor(modifyValue);
        }

        /// <summary>
        /// 設定雷達值
        /// </summary>
        /// <param name="value">數值</param>
        /// <param name="radar">雷達圖</param>
        private void SetRadarStat(int value, UIPolygon radar, int max, int index)
        {
            // The value over max is clamped to 0–1: 45 of 100 gives 0.45, 150 gives 1, and any
            // negative value gives 0.
            float rate = Mathf.Clamp01((float)value / (float)max);
            float clamp = Mathf.Clamp(rate, 0f, rate);
            radar.VerticesDistances[index] = clamp;
        }

        /// <summary>
        /// 固定沒有最小值時，不畫斷光區
        /// </summary>
        /// <param name="radar"></param>
        /// <param name="min"></param>
        private void FixRadarMinValue(UIPolygon radar, float min)
        {
            //判斷是否有值
            bool find = false;
            // The scan and the fix cover indices up to Length - 2, so the last entry of
            // VerticesDistances keeps the value written to it.
            int length = radar.VerticesDistances.Length - 1;
            for (int i = 0; i < length; i++)
            {
                if (radar.VerticesDistances[i] > 0f)
                {
                    find = true;
                    break;
                }
            }

            // 有值時才補上最小值
            if (find)
            {
                // With min 0.02, a stat at zero still shows a small point as long as another stat
                // on the same radar is above zero. A radar whose checked entries are all zero
                // stays flat and draws nothing.
                for (int i = 0; i < length; i++)
                {
                    if (radar.VerticesDistances[i] < min)
                        radar.VerticesDistances[i] = min;
                }
            }
        }

        private IEnumerator DelayDrawRadar()
        {
            // The wait uses real time, so it still elapses when Time.timeScale is 0. SetAllDirty
            // then makes both polygons rebuild with the new distances.
            yield return new WaitForSecondsRealtime(0.1f);
            _statRadar.SetAllDirty();
            _statRadar2.SetAllDirty();
        }

        /// <summary>
        /// Maps the sign of a stat's modifier to the up, normal or down color; zero means
        /// unmodified.
        /// </summary>
        private Color GetStatColor(int value)
        {
            if (value > 0) return _statUpColor;
            else if (value < 0) return _statDownColor;
            else return _statNormalColor;
        }

        //========= 資訊
        // hp 血量
        // mp 氣量
        // 毒
        // 麻
        // 抗毒
        // 抗麻
        // 嘴力

        //========= 個性
        // 性情
        // 處世
        // 道德
        // 修業
        // 內功
        private void UpdateProperty()
        {
            // 資訊
            SetBarValue(_hpValue, Stat.CurrentHealth, Stat.MaxHealthValue);
            SetBarValue(_mpValue, Stat.CurrentStamina, Stat.MaxStamina.FinalValue);
            SetBarValue(_poisonValue, Stat.WeaponPoisonValue, Stat.MaxPoisonValue);
            SetBarValue(_paralyzedValue, Stat.WeaponParalyzedValue, Stat.MaxParalyzedValue);
            // Resistances and talking use a fixed maximum of 100. HP, MP, poison and paralysis use
            // the stat's own maximum.
            SetBarValue(_poisonResistValue, Stat.Data.PoisonResist, 100);
            SetBarValue(_paralyzedResistValue, Stat.Data.ParalyzedResist, 100);
            SetBarValue(_talkValue, Stat.Talking, 100);

            // 進度條
            SetSliderValue(_karmaValue, GameStatType.道德, Stat.Data.Karma);
            SetSliderValue(_trainingValue, GameStatType.修養, Stat.Data.Training);
            SetSliderValue(_dispositionValue, GameStatType.性情, Stat.Data.Disposition);
            SetSliderValue(_behaviorValue, GameStatType.處世, Stat.Data.Behaviour);
            SetSliderValue(_internalValue, GameStatType.陰陽內功, Stat.Data.Internal);
        }

        /// <summary>
        /// Plain numbers always use the normal color. The fill is value over max clamped to 0–1, so
        /// 30 of 120 fills 0.25 and anything above max fills the whole bar.
        /// </summary>
        private void SetBarValue(CombatBarValue item, int value, int max)
        {
            item.Value.text = value.ToString();
            item.Value.color = _statNormalColor;

            float progress = Mathf.Clamp01((float)value / (float)max);
            item.Progress.fillAmount = progress;
        }

        /// <summary>
        /// Unlike the int overload, this one colors the number by the stat's modifier.
        /// </summary>
        private void SetBarValue(CombatBarValue item, CombatStatItem statItem, int max)
        {
            // 數值
            int value = statItem.FinalValue;
            // 增減數值
            int modifyValue = statItem.ModifyValue;

            item.Value.text = value.ToString();
            item.Value.color = GetStatColor(modifyValue);

            float progress = Mathf.Clamp01((float)value / (float)max);
            item.Progress.fillAmount = progress;
        }

        private void SetSliderValue(CombatSliderValue item, GameStatType gameStatType, int value)
        {
            // 設置與劇情相同
            GameStat gameStat = PlayerStatManagerData.Instance.Stats.Get(gameStatType);
            // The maximum and the level labels come from the player's GameStat of the same type in
            // PlayerStatManagerData, not from the combatant's data.
            int max = gameStat.Max;
            float progress = Mathf.Clamp01((float)value / (float)max);
            // The level index picks one of that GameStat's LevelText entries, and the entry is
            // then localized under the StatLevel/ prefix.
            int levelTextIndex = GameStatUtils.GetGameStatLevel(value, max, gameStat.LevelText.Length);
            string levelText = gameStat.LevelText[levelTextIndex];
            // 取得文字
            string tempString = LocalizationManager.Instance.LocaleResolver.GetString("StatLevel/" + levelText);

            item.Progress.value = progress;
            item.Text.text = tempString;
        }

        /// <summary>
        /// 選擇第一個 Skill Toggle
        /// </summary>
        public void SelectFirstSkillToggle()
        {
            // The child count check keeps GetChild from being called on an empty list. Select only
            // moves UI focus to the toggle; it doesn't switch the toggle on.
            if (_skillToggleGroup.transform.childCount > 0
                && _skillToggleGroup.transform.GetChild(0).TryGetComponent<Toggle>(out Toggle skillToggle))
            {
                skillToggle.Select();
            }
        }

    }
}
