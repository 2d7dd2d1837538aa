/*
 * Links a story mapping entry to an address key string, which defaults to empty, both set in the
 * Inspector.
 */
using System;
using OBB.Framework.Data;
using OBB.Framework.Utility;
using UnityEngine;

namespace Mortal.Core
{
    [Serializable]
    public class StoryCharaterImageItem
    {
        [SerializeField] private StoryMappingItem _mapping;

        public StoryMappingItem Mapping => _mapping;

        [SerializeField] private string _addressKey = "";

        public string AddressKey => _addressKey;
    }
}
