/*
 * Moves UI selection to the default control whenever the save confirmation panel opens.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Mortal.Core
{
	/// <summary>
	/// 確認儲存資料面板
	/// </summary>
	public class ConfirmSavePanel : MonoBehaviour
	{
		[SerializeField]
		private Selectable _defaultSelectable = null;

		public void OnPanelOpen()
		{
			_defaultSelectable.Select();
		}
	}
}
