/*
 * Fires single shots from a WeaponLauncher placed at a random z inside the game edges, each
 * preceded by a taunt panel. Initialize starts a loop that launches a FireCoroutine every
 * _fireRate seconds without waiting for it. Each FireCoroutine moves the launcher, spawns a
 * dialogue panel at the edge and waits about _fireDelayTime. It then removes the panel and
 * launches along _direction.
 */
using System.Collections;
using UnityEngine;

namespace Mortal.Battle
{
    public class OutsideWeaponSpawner : WeaponSpawner
    {
        [SerializeField]
        private GameEdge _gameEdgeData;
        [SerializeField]
        private WeaponLauncher _weaponLauncher;
        [SerializeField]
        private float _fireRate = 5f;
        [SerializeField]
        private float _fireDelayTime = 1f;
        [SerializeField]
        private Vector3 _direction = Vector3.zero;
        [SerializeField]
        private OutsideDialogue _dialoguePanel;

        private string[] _dialogues = new string[] { "你他媽的!", "你死定了!", "納命來!" };

        /// <summary>
        /// One timer shared by every running FireCoroutine and reset after each shot. With defaults
        /// a shot starts every 5 s and waits about 1 s, so only one coroutine uses it at a time.
        /// </summary>
        private float _currentTime;

        // Start is called before the first frame update
        void Start()
        {

        }

        public override void Initialize()
        {
            StartFire();
        }

        private void StartFire()
        {
            StartCoroutine(StartFireCoroutine());
        }

        private IEnumerator StartFireCoroutine()
        {
            WaitForSeconds wait = new WaitForSeconds(_fireRate);
            while (true)
            {
                Fire();
                yield return wait;
            }
        }

        private void Fire()
        {
            StartCoroutine(FireCoroutine());
        }

        private IEnumerator FireCoroutine()
        {
            RandomSetWeaponPoint();
            var panel = ShowDialogue();


            while (_currentTime <= _fireDelayTime)
            {
                _currentTime += Time.deltaTime;
                yield return null;
            }

            _currentTime = 0f;

            Destroy(panel);

            _weaponLauncher.Launch(_direction, 1f);
            Debug.Log("fire weapon");
        }

        private GameObject ShowDialogue()
        {
            string text = GetText();
            var pos = _weaponLauncher.transform.position;
            // The panel goes on the edge opposite the travel direction: EdgeX 10 and direction.x 1
            // give x = −10.
            pos.x = _direction.x > 0 ? _gameEdgeData.EdgeX * -1 : _gameEdgeData.EdgeX;
            var dialogue = Instantiate(_dialoguePanel, pos, Quaternion.identity, transform);
            dialogue.SetText(text);

            Debug.Log(text);
            return dialogue.gameObject;
        }

        private void RandomSetWeaponPoint()
        {
            float offset = 1f;
            // Keeps the shot one unit inside the edges: bottom −5 and top 5 give a z between −4
            // and 4.
            float z = Random.Range(_gameEdgeData.BottomEdgeZ + offset, _gameEdgeData.TopEdgeZ - offset);

            var pos = _weaponLauncher.transform.position;
            pos.z = z;
            _weaponLauncher.transform.position = pos;
        }

        private string GetText()
        {
            var range = Random.Range(0, _dialogues.Length);
            return _dialogues[range];
        }

    }
}
