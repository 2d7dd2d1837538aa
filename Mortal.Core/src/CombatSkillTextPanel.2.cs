/*
 * Fills a combat skill entry's name and level labels from talent data and, on selection, raises
 * its description key through a string event.
 */
using OBB.Framework.ScriptableEvent;
using UnityEngine;
using UnityEngine.UI;

namespace Mortal.Core
{
	/// <summary>
	/// 戰技面板文字
	/// </summary>
	public class CombatSkillTextPanel : MonoBehaviour
	{
		[SerializeField]
		private StringGameEvent _event = null;

		[SerializeField]
		private Text[] _nameText = null;

		[SerializeField]
		private Text[] _levelText = null;

		private PlayerTalentData _data;
		private string _descKey = "";

		public void Setup(PlayerTalentData data, int level)
		{
			_data = data;
			var locale = LocalizationManager.Instance.LocaleResolver;
			var name = locale.GetString(data.GetIdKey());
			foreach (var text in _nameText)
			{
				text.text = name;
			}
			// Every level label gets, for example, "Lv3" for level 3, or an empty string when the
			// talent hides its level.
			var str = _data.DisplayLevel ? $"Lv{level}" : "";
			foreach (var text in _levelText)
			{
				text.text = str;
			}
			_descKey = "PlayerTalent/Desc/" + data.Id;
		}

		public void OnItemSelected(bool selected)
		{
			if (selected)
			{
				_event.Raise(_descKey);
			}
			else
			{
				_event.Raise(null);
			}
		}
	}
}
