/*
 * Shows a dice roll's count and result. ResetStatus blanks both texts and removes the icon
 * container's children. SetDice removes them too, then writes how many dice were rolled and the
 * roll's Result.
 */
using NaughtyAttributes;
using Mortal.Core;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Mortal.Combat
{
    public class CombatDiceInfoPanel : MonoBehaviour
    {
        [SerializeField, Label("骰子數")] Text _diceText = null;
        [SerializeField, Label("骰子結果")] TextMeshProUGUI _diceResultText = null;
        [SerializeField, Label("骰子圖示容器")] GameObject _diceIconContainer = null;
        [SerializeField, Label("骰子圖示Prefab"), ReorderableList] GameObject[] _diceIcons = null;

        /// <summary>
        /// 初始化狀態
        /// </summary>
        public void ResetStatus()
        {
            // 結果
            _diceResultText.text = string.Empty;

            // 骰子圖示
            _diceText.text = string.Empty;
            //清除
            ClearDiceIcons();
        }

        /// <summary>
        /// 設置骰子
        /// </summary>
        /// <param name="dice"></param>
        public IEnumerator SetDice(DiceResult dice)
        {
            //清除骰子面板
            ClearDiceIcons();

            // 文字
            _diceText.text = dice.ResultList.Count.ToString();
            // The count text above comes from the number of entries in ResultList, while this text
            // shows Result.
            _diceResultText.text = dice.Result.ToString();

            yield return null;
        }

        /// <summary>
        /// 清除骰子面板
        /// </summary>
        private void ClearDiceIcons()
        {
            // Children are destroyed at the end of the frame, so the container still lists them
            // until then.
            foreach (Transform t in _diceIconContainer.transform)
            {
                Destroy(t.gameObject);
            }
        }

    }
}
