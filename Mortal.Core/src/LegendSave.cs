/*
 * Serializable record of a tick stamp, an end key and story entries; the story list starts empty.
 */
using System;
using System.Collections.Generic;

namespace Mortal.Core
{
    [Serializable]
    public class LegendSave
    {
        public long TimeTick;
        public string EndKey;
        public List<StorySave> Story;

        public LegendSave()
        {
            Story = new List<StorySave>();
        }
    }
}
