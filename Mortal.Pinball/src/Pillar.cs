/*
 * Exposes a pillar's index and rigidbody so other code can switch it to dynamic physics and set
 * its velocity.
 */
using UnityEngine;
namespace Mortal.Pinball {
    public class Pillar : MonoBehaviour {
        [SerializeField] private Rigidbody2D _rigidbody2D;
        [SerializeField] private Collider2D _collider2D;
        [SerializeField] private int _index;
        public int Index => _index;
        public Rigidbody2D Rigidbody => _rigidbody2D;
        public bool IsDynamic => _rigidbody2D.bodyType == RigidbodyType2D.Dynamic;

        public void SetDynamic() {
            _rigidbody2D.bodyType = RigidbodyType2D.Dynamic;
        }

        public void AddForce(Vector2 force) {
            // Replaces the current velocity outright with the given vector; no force or mass is
            // involved.
            _rigidbody2D.velocity = force;
        }

        private void OnCollisionEnter2D(Collision2D collision) {
        }
    }
}
