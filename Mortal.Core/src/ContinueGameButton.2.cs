/*
 * Shows this button only when an autosave exists, checked once in Awake.
 */
using UnityEngine;

namespace Mortal.Core
{
	/// <summary>
	/// 主畫面的繼續遊戲按鈕用來控制自動儲存檔的顯示
	/// </summary>
	public class ContinueGameButton : MonoBehaviour
	{
		private void Awake()
		{
			var exist = SaveSystem.Instance.ExistAutoSaveData();
			gameObject.SetActive(exist);
		}
	}
}
