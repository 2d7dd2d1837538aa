/*
 * Loads an animator controller through Addressables when the object starts, then puts it on the
 * required Animator and enables that Animator only if the load succeeded. The load handle is kept
 * in a field so OnDestroy can release it, and pressing Escape destroys the object, which leads to
 * that release.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Mortal.Battle {
    [RequireComponent(typeof(Animator))]
    public class TestLoadAnimator : MonoBehaviour {
        [SerializeField]
        private AssetReference _label;
        private Animator _animator;

        private void Awake() {
            _animator = GetComponent<Animator>();
        }

        private void Update() {
            if (Input.GetKeyUp(KeyCode.Escape)) {
                Destroy(gameObject);
            }
        }

        private AsyncOperationHandle<RuntimeAnimatorController> op;
        private void OnDestroy() {
            Addressables.Release(op);
            _label.ReleaseAsset();
        }

        private IEnumerator Start() {
            op = Addressables.LoadAssetAsync<RuntimeAnimatorController>(_label);

            yield return op.WaitForCompletion();
            // On failure the Animator keeps its previous controller and enabled state.
            if (op.Status == AsyncOperationStatus.Succeeded) {
                _animator.runtimeAnimatorController = op.Result;
                _animator.enabled = true;
            }
        }
    }
}
