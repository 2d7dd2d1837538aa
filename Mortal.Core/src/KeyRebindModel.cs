/*
 * Serializable wrapper around a list of key rebind entries, created empty by the constructor.
 */
using System;
using System.Collections.Generic;

namespace Mortal.Core
{
    /// <summary>
    /// 資料
    /// </summary>
    [Serializable]
    public class KeyRebindModel
    {
        public List<KeyRebindItem> List;

        public KeyRebindModel()
        {
            List = new List<KeyRebindItem>();
        }
    }
}
