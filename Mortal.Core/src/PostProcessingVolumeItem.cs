/*
 * Serializable pairing of a string key with a rendering Volume.
 */
using System;
using UnityEngine.Rendering;

namespace Mortal.Core
{
    [Serializable]
    public class PostProcessingVolumeItem
    {
        public string Key;
        public Volume Volume;
    }
}
