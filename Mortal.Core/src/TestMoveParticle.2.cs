/*
 * Test scene that flies an object from a start point to an end point at a fixed speed, optionally
 * spawns a start effect, and hides the object on arrival; pressing Space restarts the flight.
 */
using UnityEngine;

namespace Mortal.Core
{
    public class TestMoveParticle : MonoBehaviour
    {
        [SerializeField]
        private float _speed = 10;

        [SerializeField]
        private Transform _start;

        [SerializeField]
        private Transform _end;

        [SerializeField]
        private Transform _startParticle;

        [SerializeField]
        private GameObject _main;

        [SerializeField]
        private GameObject _startEffectPrefab;

        private Coroutine _coroutine;

        void Start()
        {
            _coroutine = StartCoroutine(StartMove());
        }

        void Update()
        {
            if (Input.GetKeyUp(KeyCode.Space))
            {
                // Stopping the running coroutine first keeps two flights from moving the same
                // object at once.
                StopCoroutine(_coroutine);
                _coroutine = StartCoroutine(StartMove());
            }
        }

        private System.Collections.IEnumerator StartMove()
        {
            _main.transform.position = _start.position;
            // The object is moved to the start before being switched off and on again, so it
            // reappears there.
            _main.SetActive(false);
            _main.SetActive(true);

            // 起始特效ex火焰
            if (_startEffectPrefab)
            {
                GameObject.Instantiate(_startEffectPrefab, _startParticle.position, Quaternion.identity);
            }

            Vector3 currentPosition = _main.transform.position;
            // 移動特效ex火球
            float distance = Vector3.Distance(currentPosition, _end.position);
            while (distance > 0.1f)
            {
                // Each frame moves the object at most speed × deltaTime. At speed 10 and 60 frames
                // per second that is about 0.17 units per frame, until it is within 0.1 units of
                // the end.
                currentPosition = Vector3.MoveTowards(currentPosition, _end.position, _speed * Time.deltaTime);
                _main.transform.position = currentPosition;
                distance = Vector3.Distance(currentPosition, _end.position);
                yield return null;
            }

            // 抵達後消失
            _main.SetActive(false);
        }
    }
}
