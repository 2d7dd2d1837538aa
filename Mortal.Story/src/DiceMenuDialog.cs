using System;
using System.Linq;
using Fungus;
using Mortal.Core;
using MoonSharp.Interpreter;
using UnityEngine;
using UnityEngine.UI;

namespace Mortal.Story
{
    /// <summary>
    /// A story choice decided by dice. Each option shows the lowest roll that reaches it. The start
    /// button rolls; continue takes the option of the highest threshold the roll reached; the
    /// restart button spends a fate point to roll again.
    /// </summary>
    public class DiceMenuDialog : CustomMenuDialog
    {
        [SerializeField] private DiceStatItem _dice;
        [SerializeField] private Text _diceText;
        [SerializeField] private Text _resultText;
        [SerializeField] private Button _startButton;
        [SerializeField] private Button _continueButton;
        [SerializeField] private Button _restartButton;

        private int[] _thresholds;
        private int _result;

        protected override void Awake()
        {
            base.Awake();
            // The action buttons sit under the dialog too but are not options.
            cachedButtons = cachedButtons.Where(b => b != _startButton && b != _continueButton && b != _restartButton).ToArray();
            _thresholds = new int[cachedButtons.Length];
            _startButton.onClick.AddListener(PressStartButton);
            _continueButton.onClick.AddListener(PressContinueButton);
            _restartButton.onClick.AddListener(() =>
            {
                if (UseFatePoint())
                {
                    PressRestartButton();
                }
            });
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            _diceText.text = $"骰子 {_dice.Dice}D{_dice.Sides} + {_dice.Base}";
            ShowRoll(false);
        }

        /// <summary>
        /// Adds an option reached by a roll of at least threshold; its last text shows the threshold.
        /// </summary>
        public bool AddOption(string text, int threshold, LuaEnvironment luaEnv, Closure callBack)
        {
            int index = Array.FindIndex(cachedButtons, b => !b.gameObject.activeSelf);
            if (index < 0 || !AddOption(text, true, luaEnv, callBack))
            {
                return false;
            }

            _thresholds[index] = threshold;
            Text[] texts = cachedButtons[index].GetComponentsInChildren<Text>(true);
            texts[texts.Length - 1].text = ">=" + threshold;
            return true;
        }

        public void PressStartButton()
        {
            Roll();
        }

        public void PressRestartButton()
        {
            Roll();
        }

        /// <summary>
        /// Chooses the shown option of the highest threshold not above the roll, or the lowest one
        /// when the roll reaches none.
        /// </summary>
        public void PressContinueButton()
        {
            var options = Enumerable.Range(0, cachedButtons.Length)
                .Where(i => cachedButtons[i].gameObject.activeSelf)
                .OrderBy(i => _thresholds[i])
                .ToList();
            if (options.Count == 0)
            {
                return;
            }

            int chosen = options.LastOrDefault(i => _thresholds[i] <= _result);
            if (_thresholds[chosen] > _result)
            {
                chosen = options[0];
            }

            ShowRoll(false);
            cachedButtons[chosen].onClick.Invoke();
        }

        public bool UseFatePoint()
        {
            var stats = PlayerStatManagerData.Instance.Stats;
            if (stats.Get(GameStatType.命運).FinalValue <= 0)
            {
                return false;
            }

            stats.Add(GameStatType.命運, -1);
            return true;
        }

        private void Roll()
        {
            _result = _dice.Base + DiceUtils.GetDiceResult(_dice.Dice, _dice.Sides).Result;
            _resultText.text = _result.ToString();
            ShowRoll(true);
        }

        private void ShowRoll(bool rolled)
        {
            _resultText.gameObject.SetActive(rolled);
            _startButton.gameObject.SetActive(!rolled);
            _continueButton.gameObject.SetActive(rolled);
            _restartButton.gameObject.SetActive(rolled && PlayerStatManagerData.Instance.Stats.Get(GameStatType.命運).FinalValue > 0);
        }
    }
}
