/*
 * Test scene with one button per sound asset and per music asset, plus stop and volume controls,
 * all forwarded to SoundManager or SystemSettings. Start waits for the loading screen to unload
 * when a SceneController exists, then builds both button lists. Pressing F4 returns to the title.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Mortal.Core
{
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
        private Slider _sliderMusicVolume;

        [SerializeField]
        private Slider _sliderSoundVolume;

        IEnumerator Start()
        {
            if (SceneController.Instance != null)
            {
                yield return SceneController.Instance.UnloadLoading();
            }

            for (int i = 0; i < _soundItems.Length; i++)
            {
                // Each button stores its array index, which comes back through OnClick to pick the
                // clip. Sound and music buttons share one prefab but use separate handlers and
                // separate index ranges.
                TestVFXButton button = GameObject.Instantiate(_button, _soundContainer).GetComponent<TestVFXButton>();
                button.Setup(_soundItems[i].name, i);
                button.OnClick += SoundButton_OnClick;
            }

            for (int i = 0; i < _musicItems.Length; i++)
            {
                TestVFXButton button = GameObject.Instantiate(_button, _musicContainer).GetComponent<TestVFXButton>();
                button.Setup(_musicItems[i].name, i);
                button.OnClick += MusicButton_OnClick;
            }
        }

        void Update()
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
            SoundData item = _soundItems[index];
            SoundManager.Instance.PlaySound(item.Key);
        }

        private void MusicButton_OnClick(int index, GameObject obj)
        {
            MusicData item = _musicItems[index];
            SoundManager.Instance.PlayMusic(item.Key);
        }

        public void StopMusic()
        {
            SoundManager.Instance.StopMusic();
        }

        /// <summary>
        /// The value goes unchanged to SystemSettings, so its range comes from the caller, such as
        /// a slider's minimum and maximum.
        /// </summary>
        public void SetMusicVolume(float value)
        {
            SystemSettings.SetMusicVolume(value);
        }

        public void SetSoundVolume(float value)
        {
            SystemSettings.SetSoundVolume(value);
        }
    }
}
