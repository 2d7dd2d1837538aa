/*
 * Test that moves an object from a start point to an end point at a fixed speed. It spawns an
 * optional effect at the start point and hides the object on arrival. Space stops the running move
 * and starts a fresh one.
 */
namespace Mortal.Core
{
    using System.Collections;
    using UnityEngine;
    public class TestMoveParticle : MonoBehaviour
    {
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

        [SerializeField]
        private float _speed = 10f;
        private Coroutine _coroutine;

        private void Start()
        {
            // The coroutine handle is kept so Space can stop it.
            this._coroutine = this.StartCoroutine(this.StartMove());
        }

        private void Update()
        {
            if (Input.GetKeyUp(KeyCode.Space))
            {
                // The old run is stopped first so that two coroutines never drive the same
                // transform.
                this.StopCoroutine(this._coroutine);
                this._coroutine = this.StartCoroutine(this.StartMove());
            }
        }

        private IEnumerator StartMove()
        {
            this._main.transform.position = this._start.position;
            this._main.SetActive(false);
            // Turning the object off and on restarts components that react to enabling, such as
            // particle systems that play on awake.
            this._main.SetActive(true);
            if (this._startEffectPrefab)
            {
                // Each run spawns a new effect instance; none is removed here.
                GameObject.Instantiate(
                    this._startEffectPrefab,
                    this._startParticle.position,
                    Quaternion.identity
                );
            }
            var pos = this._main.transform.position;
            var distance = Vector3.Distance(pos, this._end.position);
            // MoveTowards never overshoots. At speed 10, a 5-unit path takes about 0.5 s and ends
            // within 0.1 units of the end point.
            while (distance > 0.1f)
            {
                pos = Vector3.MoveTowards(pos, this._end.position, this._speed * Time.deltaTime);
                this._main.transform.position = pos;
                distance = Vector3.Distance(pos, this._end.position);
                yield return null;
            }
            this._main.SetActive(false);
        }
    }
}   // namespace Mortal.Core
