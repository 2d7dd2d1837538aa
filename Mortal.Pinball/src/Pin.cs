/*
 * A pin that plays its hit sound when a marble collides with it while the pin is still non-dynamic
 * and nearly motionless.
 */
using Mortal.Core;
using UnityEngine;
namespace Mortal.Pinball {
    public class Pin : MonoBehaviour {
        [SerializeField] private Rigidbody2D _rigidbody2D;
        [SerializeField] private Collider2D _collider2D;
        [SerializeField] private SoundData _hitSound;
        public Rigidbody2D Rigidbody => _rigidbody2D;
        public bool IsDynamic => _rigidbody2D.bodyType == RigidbodyType2D.Dynamic;

        public void SetDynamic() {
            _rigidbody2D.bodyType = RigidbodyType2D.Dynamic;
        }

        private void OnCollisionEnter2D(Collision2D collision) {
            // Once the pin has been switched to dynamic, as when scattered, hits make no sound.
            if (_rigidbody2D.bodyType == RigidbodyType2D.Dynamic) {
                return;
            }
            if (collision.collider.TryGetComponent(out Marble marble)) {
                // Sound plays only if the pin itself moves slower than 0.1, so a moving pin stays
                // silent.
                if (_rigidbody2D.velocity.magnitude < 0.1f) {
                    SoundManager.Instance.PlaySound(_hitSound.Key);
                }

            }
        }

    }
}
