namespace Mortal.Core
{
    using UnityEngine;
    public class DevelopmentOnly : MonoBehaviour
    {
        [SerializeField]
        private bool _active = true;

        private void Start()
        {
            #if UNITY_EDITOR
            #else
            if (UnityEngine.Debug.isDebugBuild == false)
            {
                if (this._active == true)
                {
                    this.gameObject.SetActive(false);
                    GameObject.Destroy(this.gameObject);
                }
            }
            #endif
        }
    }
}   // namespace Mortal.Core
