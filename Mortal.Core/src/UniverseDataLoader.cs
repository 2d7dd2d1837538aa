/*
 * Asks the shared SaveSystem to load universe data once, when this component starts.
 */
using OBB.Framework;
using UnityEngine;

namespace Mortal.Core
{
    public class UniverseDataLoader : MonoBehaviour
    {
        private void Start()
        {
            SaveSystem.Instance.LoadUniverseData();
        }
    }
}
