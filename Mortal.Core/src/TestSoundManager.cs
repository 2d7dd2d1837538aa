/*
 * Sound test scene. After the loading screen is unloaded, it builds one button per sound and per
 * music entry in their own containers. Clicks play the matching sound or music through
 * SoundManager, UI hooks stop music and set volumes through SystemSettings, and F4 returns to the
 * title.
 */
namespace Mortal.Core
{
    using System.Collections;
    using UnityEngine;

    public class TestSoundManager : MonoBehaviour
    {
        [SerializeField]
        private GameObject _button;
        [SerializeField]
        private Transform _soundContainer;
        [SerializeField]
        private Transform _musicContainer;
        [SerializeField]
        private SoundData[] _soundItems;
        [SerializeField]
        private MusicData[] _musicItems;
        [SerializeField]
        private UnityEngine.UI.Slider _sliderMusicVolume;
        [SerializeField]
        private UnityEngine.UI.Slider _sliderSoundVolume;

        private IEnumerator Start()
        {
            // SceneController may be absent when the scene is run on its own.
            if (SceneController.Instance != null)
            {
                yield return SceneController.Instance.UnloadLoading();
            }

            for (var i = 0; i < this._soundItems.Length; i++)
            {
                TestVFXButton newButton = GameObject.Instantiate(this._button, this._soundContainer).GetComponent<TestVFXButton>();
                // Indexes restart at 0 for each list, so each handler indexes only its own array.
                newButton.Setup(this._soundItems[i].name, i);
                newButton.OnClick += this.SoundButton_OnClick;
            }

            for (var i = 0; i < this._musicItems.Length; i++)
            {
                TestVFXButton newButton = GameObject.Instantiate(this._button, this._musicContainer).GetComponent<TestVFXButton>();
                newButton.Setup(this._musicItems[i].name, i);
                // Music buttons use a separate handler so the same index maps into _musicItems.
                newButton.OnClick += this.MusicButton_OnClick;
            }
        }

        /// <summary>
        /// F4 only works when a SceneController exists.
        /// </summary>
        private void Update()
        {
            if (Input.GetKeyUp(KeyCode.F4))
            {
                if (SceneController.Instance != null)
                {
                    SceneController.Instance.LoadTitle();
                }
            }
        }

        private void SoundButton_OnClick(int index, GameObject obj)
        {
            var item = this._soundItems[index];
            SoundManager.Instance.PlaySound(item.Key);
        }

        private void MusicButton_OnClick(int index, GameObject obj)
        {
            MusicData item = this._musicItems[index];
            SoundManager.Instance.PlayMusic(item.Key);
        }

        #region UI

        public void StopMusic()
        {
            SoundManager.Instance.StopMusic();
        }

        /// <summary>
        /// Intended for a slider's value-changed callback; the value passes straight to
        /// SystemSettings.
        /// </summary>
        public void SetMusicVolume(float value)
        {
            SystemSettings.SetMusicVolume(value);
        }

        public void SetSoundVolume(float value)
        {
            SystemSettings.SetSoundVolume(value);
        }

        #endregion
    }
}   // namespace Mortal.Core
