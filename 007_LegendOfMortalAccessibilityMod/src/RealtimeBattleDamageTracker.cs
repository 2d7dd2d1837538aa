/*
 * Tracks whether player damage is currently being dealt in a realtime battle, using a nesting
 * depth of open scopes. Callers mark source ids with an expiry time, and an owned scope can only
 * begin for an id that is still marked. Per-id scope counts let ClearSource remove all of that
 * id's open scopes from the depth at once. All times are ticks that the caller supplies.
 */
using System;
using System.Collections.Generic;

namespace LegendOfMortalAccessibilityMod
{
    internal sealed class RealtimeBattleDamageTracker
    {
        /// <summary>
        /// Maps each source id to the tick at which its mark expires.
        /// </summary>
        private readonly Dictionary<int, Int64> _sources = new Dictionary<int, Int64>();
        /// <summary>
        /// Counts the owned scopes still open for each id. Unscoped begins are counted only in
        /// Depth.
        /// </summary>
        private readonly Dictionary<int, int> _activeSourceScopes = new Dictionary<int, int>();
        private readonly Int64 _sourceLifetimeTicks;
        private Int64 _lastCleanupTicks;

        public RealtimeBattleDamageTracker(Int64 sourceLifetimeTicks)
        {
            _sourceLifetimeTicks = sourceLifetimeTicks;
        }

        public int Depth { get; private set; }

        public int SourceCount
        {
            get { return _sources.Count; }
        }

        public bool IsPlayerDamageActive
        {
            get { return Depth > 0; }
        }

        public void Reset()
        {
            _sources.Clear();
            _activeSourceScopes.Clear();
            _lastCleanupTicks = 0L;
            Depth = 0;
        }

        public void BeginUnscoped()
        {
            Depth++;
        }

        /// <summary>
        /// Returns false and leaves Depth unchanged when no scope is open, so an extra end never
        /// drives the depth below zero.
        /// </summary>
        public bool EndUnscoped()
        {
            if (Depth <= 0)
            {
                return false;
            }

            Depth--;
            return true;
        }

        public void MarkSource(int id, Int64 nowTicks)
        {
            Cleanup(nowTicks);
            // Marking again replaces the expiry. With a lifetime of 100, a mark at tick 1000
            // expires at 1100.
            _sources[id] = nowTicks + _sourceLifetimeTicks;
        }

        public int ClearSource(int id)
        {
            _sources.Remove(id);
            int activeScopes;
            if (!_activeSourceScopes.TryGetValue(id, out activeScopes) || activeScopes <= 0)
            {
                return 0;
            }

            _activeSourceScopes.Remove(id);
            // All scopes still open for the id are taken off Depth, clamped at zero, and their
            // count is returned to the caller.
            Depth -= activeScopes;
            if (Depth < 0)
            {
                Depth = 0;
            }

            return activeScopes;
        }

        public bool IsMarked(int id, Int64 nowTicks)
        {
            Cleanup(nowTicks);
            Int64 expiresTicks;
            if (!_sources.TryGetValue(id, out expiresTicks))
            {
                return false;
            }

            // The expiry tick itself still counts as marked: a mark expiring at 1100 holds at 1100
            // and fails at 1101. Cleanup removes only marks strictly past that tick, which matches
            // this test.
            return expiresTicks >= nowTicks;
        }

        public bool TryBeginOwnedScope(int id, Int64 nowTicks)
        {
            if (!IsMarked(id, nowTicks))
            {
                return false;
            }

            int activeScopes;
            _activeSourceScopes.TryGetValue(id, out activeScopes);
            _activeSourceScopes[id] = activeScopes + 1;
            Depth++;
            return true;
        }

        /// <summary>
        /// Returns false for an id with no open owned scope, so an end without a matching begin
        /// does not change Depth.
        /// </summary>
        public bool EndOwnedScope(int id)
        {
            int activeScopes;
            if (!_activeSourceScopes.TryGetValue(id, out activeScopes) || activeScopes <= 0)
            {
                return false;
            }

            if (activeScopes == 1)
            {
                _activeSourceScopes.Remove(id);
            }
            else
            {
                _activeSourceScopes[id] = activeScopes - 1;
            }

            if (Depth > 0)
            {
                Depth--;
            }

            return true;
        }

        public int Cleanup(Int64 nowTicks)
        {
            // Cleanup runs at most once every 50,000,000 ticks, and the first call after
            // construction or Reset always runs because the last time is then zero.
            if (_lastCleanupTicks != 0L && nowTicks - _lastCleanupTicks < 50000000L)
            {
                return 0;
            }

            _lastCleanupTicks = nowTicks;
            // Stale keys are collected first and removed afterwards, because a Dictionary cannot
            // be changed while it is being enumerated.
            List<int> stale = new List<int>();
            foreach (KeyValuePair<int, Int64> source in _sources)
            {
                if (source.Value < nowTicks)
                {
                    stale.Add(source.Key);
                }
            }

            for (int i = 0; i < stale.Count; i++)
            {
                _sources.Remove(stale[i]);
            }

            return stale.Count;
        }
    }
}
