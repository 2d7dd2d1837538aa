using System.Collections;
using UnityEngine;

namespace Mortal.Core
{
    /// <summary>
    /// Loads an Animator's controller from Addressables before the character is shown, and frees it
    /// with the object.
    /// </summary>
    public class AnimatorAssetController : MonoBehaviour
    {
        [SerializeField] private Animator _animator;
        [SerializeField] private AssetReferenceCache<RuntimeAnimatorController> _controller = new AssetReferenceCache<RuntimeAnimatorController>();

        public IEnumerator LoadData()
        {
            _animator.runtimeAnimatorController = _controller.LoadSync();
            yield break;
        }

        private void OnDestroy()
        {
            _controller.Release();
        }
    }
}
