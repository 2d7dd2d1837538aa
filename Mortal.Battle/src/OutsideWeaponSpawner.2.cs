/*
 * Launches a weapon from a random z position on a fixed timer after Initialize. Every _fireRate
 * seconds it starts a separate shot routine without waiting for the last one to end. That routine
 * moves the launcher, shows a random taunt panel at the screen edge opposite the fire direction,
 * and counts frame time up to _fireDelayTime. It then removes the panel and launches. The frame
 * timer is one field that every running shot routine shares.
 */
using System.Collections;
using UnityEngine;

namespace Mortal.Battle
{
    public class OutsideWeaponSpawner : WeaponSpawner
    {
        #region Serialize Field

        [SerializeField]
        private GameEdge _gameEdgeData;
        
        [SerializeField]
        private WeaponLauncher _weaponLauncher;

        [SerializeField]
        private float _fireRate = 5f;

        [SerializeField]
        private float _fireDelayTime = 1f;

        [SerializeField]
        private OutsideDialogue _dialoguePanel;

        [SerializeField]
        private Vector3 _direction = Vector3.zero;

        #endregion

        #region Field

        /// <summary>
        /// One of these lines is picked at random for each shot's dialogue panel.
        /// </summary>
        private string[] _dialogues = new[]
        {
            "你他媽的!",
            "你死定了!",
            "納命來!",
        };

        /// <summary>
        /// This field is shared by every running FireCoroutine and reset to 0 after each delay.
        /// With the defaults (rate 5, delay 1), only one routine is counting at a time.
        /// </summary>
        private float _currentTime;

        #endregion
        
        // Start is called before the first frame update
        private void Start()
        {

        }

        #region Private Method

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
            // Fire returns at once, so launches are spaced _fireRate apart, and each one lags its
            // own timer tick by about _fireDelayTime.
            var wait = new WaitForSeconds(_fireRate);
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

            // Because the test uses <=, the loop runs until elapsed time passes the delay. At a
            // steady 0.02 s per frame and a delay of 1, that takes about 51 frames.
            while (_currentTime <= _fireDelayTime)
            {
                _currentTime += Time.deltaTime;
                yield return null;
            }
            _currentTime = 0f;
            
            Destroy(panel);
            _weaponLauncher.Launch(_direction, 1f);
            Debug.Log($"fire weapon");
        }

        private GameObject ShowDialogue()
        {
            var text = GetText();
            var pos = _weaponLauncher.transform.position;
            // The panel goes on the side opposite the fire direction. With EdgeX 10 and a
            // direction x of 1, the panel x is -10; any direction x of 0 or less puts it at +10.
            pos.x = _direction.x> 0 ? _gameEdgeData.EdgeX * -1f : _gameEdgeData.EdgeX;
            // Parenting the panel to this spawner keeps it with the spawner's hierarchy until the
            // shot routine destroys it.
            var panel = Instantiate(_dialoguePanel, pos, Quaternion.identity,this.transform);
            panel.SetText(text);
            
            Debug.Log(text);
            return panel.gameObject;
        }

        private void RandomSetWeaponPoint()
        {
            var size = 1f;
            // A 1-unit margin keeps the launcher inside the edges. With edges of -5 and 5, the
            // float Range gives a z between -4 and 4 inclusive.
            var randomZ = Random.Range(_gameEdgeData.BottomEdgeZ + size,_gameEdgeData.TopEdgeZ - size);
            var pos = _weaponLauncher.transform.position;
            pos.z = randomZ;
            _weaponLauncher.transform.position = pos;
        }

        private string GetText()
        {
            // The integer Range excludes its upper bound, so the index is 0, 1 or 2 for the three
            // lines.
            var index = UnityEngine.Random.Range(0, _dialogues.Length);
            return _dialogues[index];
        }

        #endregion
    }
}
