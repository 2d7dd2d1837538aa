using UnityEngine;

namespace Mortal.Battle
{
    /// <summary>
    /// Marker only. PointWeaponSpawner fires at these children's positions.
    /// </summary>
    public class WeaponPoint : MonoBehaviour
    {

        // Start is called before the first frame update
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

        }
    }
}
