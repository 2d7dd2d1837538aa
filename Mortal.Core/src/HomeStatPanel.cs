/*
 * Fills the sect overview panel when it opens. It refreshes the four value panels, writes the sect
 * level as a Chinese numeral, and picks a localized title and description keyed by the sect-scale
 * stat. Opening also lets the upgrade button answer its input action, and closing stops that
 * again.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using TMPro;
using NaughtyAttributes;

namespace Mortal.Core
{
    public class HomeStatPanel : MonoBehaviour
    {
        [SerializeField]
        private InputActionAsset _inputActionAsset;
        [SerializeField]
        private InputButton _upgradeButton;

        [Header("數值")]
        [SerializeField, Label("門派等級")]
        private TextMeshProUGUI _homeLevelText;
        [SerializeField, Label("名聲")]
        private NormalValuePanel _fameProgress;
        [SerializeField, Label("門人")]
        private NormalValuePanel _peopleProgress;
        [SerializeField, Label("向心")]
        private ProgressValuePanel _unityProgress;
        [SerializeField, Label("資產")]
        private NormalValuePanel _assetsValue;

        [Header("門派資訊")]
        [SerializeField, Label("標題")]
        private Text _titleText;
        [SerializeField, Label("描述")]
        private Text _descText;

        [Header("資料")]
        [SerializeField, Label("門派規模")]
        private GameStat _level;

        public void OnPanelOpen()
        {
            UpdateData();
            // InputButton.SetActive only gates the input shortcut; the button object itself stays
            // as it is.
            _upgradeButton.SetActive(true);
        }

        public void OnPanelClose()
        {
            _upgradeButton.SetActive(false);
        }

        private void UpdateData()
        {
            var playerStats = PlayerStatManagerData.Instance;

            _fameProgress.UpdateStatus();
            _peopleProgress.UpdateStatus();
            _unityProgress.UpdateStatus();
            _assetsValue.UpdateStatus();

            // The level text uses the serialized GameStat, while the title and description below
            // read the 門派規模 stat through PlayerStatManagerData.
            _homeLevelText.text = GameStatUtils.ChineseNumber(_level.FinalValue);

            var localeResolver = LocalizationManager.Instance.LocaleResolver;

            int fictionData = playerStats.Stats.Get(GameStatType.門派規模).FinalValue;

            // The stat value goes straight into the key, so a value of 3 looks up
            // PlayerInfo/FictionTitle/3 and PlayerInfo/FictionDesc/3.
            _titleText.text = localeResolver.GetString($"PlayerInfo/FictionTitle/{fictionData}");
            _descText.text = localeResolver.GetString($"PlayerInfo/FictionDesc/{fictionData}");
        }
    }
}
