/*
 * Hides the continue button in Awake when SaveSystem reports no autosave. The check runs only
 * once.
 */
using UnityEngine;

namespace Mortal.Core
{
    public class ContinueGameButton : MonoBehaviour
    {
        private void Awake()
        {
            //檢查autosave是否存在，存在則開啟換檔按鈕
            bool b = SaveSystem.Instance.ExistAutoSaveData();
            gameObject.SetActive(b);
        }
    }
}
