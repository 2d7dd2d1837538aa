/*
 * Particle test scene. After the loading screen is unloaded, it builds one button per configured
 * item. Clicking a button finds the object named after that item's prefab, or creates it, then
 * plays its particle system with an optional sound and stops it after three seconds. F4 returns to
 * the title.
 */
namespace Mortal.Core
{
    using System.Collections;
    using UnityEngine;
    using UnityEngine.UI;

    public class TestParticleManager : MonoBehaviour
    {
        [SerializeField]
        private GameObject _button;
        [SerializeField]
        private Transform _container;
        [SerializeField]
        private Transform _display;
        [SerializeField]
        private TestParticleItem[] _items;

        private Camera _mainCamera;

        private IEnumerator Start()
        {
            // SceneController may be absent when the scene is run on its own.
            if (SceneController.Instance != null)
            {
                yield return SceneController.Instance.UnloadLoading();
            }

            this._mainCamera = Camera.main;
            for (var i = 0; i < this._items.Length; i++)
            {
                // The button prefab must carry TestVFXButton; the index ties each button back to
                // _items.
                TestVFXButton newButton = GameObject.Instantiate(this._button, this._container).GetComponent<TestVFXButton>();
                newButton.Setup(this._items[i].Prefab.name, i);
                newButton.OnClick += this.Button_OnClick;
            }
        }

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

        private void Button_OnClick(int index, GameObject gameObject)
        {
            var item = this._items[index];
            var source = item.Prefab;
            var name = source.name;
            // The lookup by name lets repeated clicks reuse one instance. This works because the
            // clone below is renamed to exactly the prefab name.
            var particleObject = GameObject.Find(name);
            if (GameObject.Find(name) == null)
            {
                #region Clone
                // The clone is placed at the item's own Transform when one is set, otherwise at
                // the display point.
                var position = item.Transform != null ? item.Transform.position : this._display.position;
                particleObject = GameObject.Instantiate(source, position, Quaternion.identity);
                particleObject.name = name;
                #endregion
            }
            var particleSystem = particleObject.GetComponent<ParticleSystem>();
            StartCoroutine(this.PlayParticle(particleSystem, item));
        }

        private IEnumerator PlayParticle(ParticleSystem particleSystem, TestParticleItem item)
        {
            // If the system is already playing, it is not restarted and no sound plays, but a new
            // three-second stop timer still begins.
            if (!particleSystem.isPlaying)
            {
                if (item.Sound != null)
                {
                    SoundManager.Instance.PlaySound(item.Sound.Key);
                }
                particleSystem.Play();
            }

            yield return new WaitForSeconds(3);
            // The null check covers an object destroyed during the wait.
            if (particleSystem != null)
            {
                if (particleSystem.isPlaying)
                {
                    particleSystem.Stop();
                }
            }
        }

        /// <summary>
        /// Inspector entry pairing a particle prefab with an optional spawn point and sound.
        /// </summary>
        [System.Serializable]
        private class TestParticleItem
        {
            public Transform Transform;
            public GameObject Prefab;
            public SoundData Sound;
        }
    }
}
