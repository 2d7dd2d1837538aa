/*
 * Named year, month and stage record mirroring GameTime's date fields.
 */
using System;

namespace Mortal.Core
{
    [Serializable]
    public class TimeSave
    {
        public string Name = "";
        public int Year;
        public int Month;
        public MonthStageType Stage;
    }
}
