/*
 * Serializable top-level record holding a version, tick stamp, four LibrarySave lists, read story
 * strings, a title partner number and the current slot name.
 */
using System;
using System.Collections.Generic;


namespace Mortal.Core
{
    [Serializable]
    public class UniverseSave
    {
        public string Version;
        public long TimeTicks;
        public List<LibrarySave> LibraryData1;
        public List<LibrarySave> LibraryData2;
        public List<LibrarySave> LibraryData3;
        public List<LibrarySave> LibraryData4;
        public List<string> ReadStoryData;
        public int TitlePartner;
        public string CurrentSlot;

        /// <summary>
        /// Creates all five lists empty and sets TitlePartner to 0 explicitly; Version and
        /// CurrentSlot stay null until assigned.
        /// </summary>
        public UniverseSave()
        {
            LibraryData1 = new List<LibrarySave>();
            LibraryData2 = new List<LibrarySave>();
            LibraryData3 = new List<LibrarySave>();
            LibraryData4 = new List<LibrarySave>();
            ReadStoryData = new List<string>();
            TitlePartner = 0;
        }
    }
}
