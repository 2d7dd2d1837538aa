/*
 * Loads an animator controller through Addressables when the object starts and assigns it to the
 * Animator, enabling the Animator only if the load succeeded. Escape destroys the object, and
 * OnDestroy releases both the load handle and the reference's asset.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.ResourceProviders;

namespace Mortal.Battle
{
    /// <summary>
    /// RequireComponent makes sure the Animator that Awake looks up exists.
    /// </summary>
    [RequireComponent(typeof(Animator))]
    public class TestLoadAnimator : MonoBehaviour
    {
        [SerializeField]
        private AssetReference _label;
        private Animator _animator;
        AsyncOperationHandle<RuntimeAnimatorController> op;
        private void Awake()
        {
            _animator = GetComponent<Animator>();
        }
        private void Update()
        {
            if (Input.GetKeyUp(KeyCode.Escape))
            {
                Destroy(gameObject);
            }
        }
        private void OnDestroy()
        {
            Addressables.Release(op);
            _label.ReleaseAsset();
        }
        private IEnumerator Start()
        {
            op = Addressables.LoadAssetAsync<RuntimeAnimatorController>(_label);
            // WaitForCompletion finishes the load synchronously, so the status check below sees a
            // finished operation.
            yield return op.WaitForCompletion();
            if (op.Status == AsyncOperationStatus.Succeeded)
            {
                _animator.runtimeAnimatorController = op.Result;
                // The Animator is enabled only after a controller is assigned, so it never runs
                // without one.
                _animator.enabled = true;
            }
        }
    }
}
