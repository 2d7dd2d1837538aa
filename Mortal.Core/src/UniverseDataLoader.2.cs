/*
 * On Start, asks the SaveSystem singleton to load universe data.
 */
using UnityEngine;

namespace Mortal.Core
{
    public class UniverseDataLoader : MonoBehaviour
    {
        void Start()
        {
            SaveSystem.Instance.LoadUniverseData();
        }
    }
}
