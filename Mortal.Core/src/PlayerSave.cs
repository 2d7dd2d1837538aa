/*
 * Serializable set of fixed integer player fields covering attributes, money, resistances, title
 * and lover. It stands apart from GameSave, which stores stats as key/value StatSave entries
 * instead.
 */
using System;

namespace Mortal.Core
{
    [Serializable]
    public class PlayerSave
    {
        public int Life;
        public int Stamina;
        public int Dexterity;
        public int Money;
        public int Charisma;
        public int Literacy;
        public int Mental;
        public int Disposition;
        public int Behaviour;
        public int Training;
        public int Karma;
        public int Talking;
        public int Fate;
        public int Contribution;
        public int Cook;
        public int PoisonResistance;
        public int ParalysisResistance;
        public int Title;
        public int Lover;
    }
}
