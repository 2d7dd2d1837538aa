/*
 * Fills a list row with two labels, one TextMeshPro and one legacy UI Text, plus an icon sprite,
 * all passed in by the caller.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Mortal.Core
{
	/// <summary>
	/// 官職選項裡的列表項
	/// </summary>
	public class PositionOptionPanel : MonoBehaviour
	{
		[SerializeField] private TextMeshProUGUI _text1;
		[SerializeField] private Text _text2;
		[SerializeField] private Image _icon;

		public void Setup(string text1, string text2, Sprite icon)
		{
			_text1.text = text1;
			_text2.text = text2;
			_icon.sprite = icon;
		}
	}
}
