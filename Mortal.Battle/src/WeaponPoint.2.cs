using UnityEngine;

namespace Mortal.Battle
{
    /// <summary>
    /// Has no behaviour; it serves only as a marker component.
    /// </summary>
    public class WeaponPoint : MonoBehaviour
    {
        #region Unity Method

        // Start is called before the first frame update
        void Start()
        {
        
        }

        // Update is called once per frame
        void Update()
        {
        
        }

        #endregion
    }
}
