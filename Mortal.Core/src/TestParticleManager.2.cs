/*
 * Test scene that lists particle prefabs as buttons and plays one when its button is clicked.
 * Start waits for the loading screen to unload if a SceneController exists, then creates a
 * TestVFXButton for each item, carrying the item's index. A click reuses a scene object named
 * after the prefab or instantiates a new one. PlayParticle plays it with its sound and stops it
 * three seconds later. Pressing F4 returns to the title.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System;

namespace Mortal.Core
{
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

        IEnumerator Start()
        {
            if (SceneController.Instance != null)
            {
                yield return SceneController.Instance.UnloadLoading();
            }

            _mainCamera = Camera.main;

            for (int i = 0; i < _items.Length; i++)
            {
                TestVFXButton button = GameObject.Instantiate(_button, _container).GetComponent<TestVFXButton>();
                button.Setup(_items[i].Prefab.name, i);
                button.OnClick += Button_OnClick;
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

        private void Button_OnClick(int index, GameObject gameObject)
        {
            TestParticleItem item = _items[index];
            GameObject itemPrefab = item.Prefab;
            string prefabName = itemPrefab.name;
            GameObject targetObj = GameObject.Find(prefabName);
            if (GameObject.Find(prefabName) == null)
            {
                // An item without its own Transform appears at the shared display point.
                Vector3 position = item.Transform != null ? item.Transform.position : _display.position;
                targetObj = GameObject.Instantiate(itemPrefab, position, Quaternion.identity);
                // Instantiate gives the copy a different name, so renaming it to the prefab's name
                // lets later clicks find and reuse it instead of spawning another.
                targetObj.name = prefabName;
            }

            ParticleSystem particle = targetObj.GetComponent<ParticleSystem>();
            StartCoroutine(PlayParticle(particle, item));
        }

        private IEnumerator PlayParticle(ParticleSystem particleSystem, TestParticleItem item)
        {
            // A click on an effect that is already playing skips the sound and Play but still
            // schedules its own stop.
            if (!particleSystem.isPlaying)
            {
                if (item.Sound != null)
                {
                    SoundManager.Instance.PlaySound(item.Sound.Key);
                }

                particleSystem.Play();
            }

            yield return new WaitForSeconds(3f);

            // The null check covers an effect that was destroyed during the three-second wait.
            if (particleSystem != null && particleSystem.isPlaying)
            {
                particleSystem.Stop();
            }
        }

        [Serializable]
        class TestParticleItem
        {
            public Transform Transform;

            public GameObject Prefab;

            public SoundData Sound;
        }
    }
}
