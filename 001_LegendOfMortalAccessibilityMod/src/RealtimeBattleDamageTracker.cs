/*
 * Decides whether a damage event should be announced by tracking which damage calls run on the
 * player's behalf. Callers open and close scopes around damage code. Unscoped scopes need nothing;
 * owned scopes are tied to a source id that MarkSource recently marked; reflection scopes carry
 * their own answer. Depth counts the open unscoped and owned scopes, and ShouldAnnounceDamage
 * reads this state. Source marks expire after the lifetime passed to the constructor and are
 * pruned by a throttled Cleanup.
 */
using System.Collections.Generic;

namespace LegendOfMortalAccessibilityMod
{
    internal sealed class RealtimeBattleDamageTracker
    {
        /// <summary>
        /// Added to the mark time to get each source's expiry. _sources maps an id to that expiry,
        /// and _activeSourceScopes maps an id to its count of open owned scopes.
        /// </summary>
        private readonly long _sourceLifetimeTicks;
        private readonly Dictionary<int, long> _sources = new Dictionary<int, long>();
        private readonly Dictionary<int, int> _activeSourceScopes = new Dictionary<int, int>();
        private readonly List<bool> _reflectionScopes = new List<bool>();
        private long _lastCleanupTicks;

        public RealtimeBattleDamageTracker(long sourceLifetimeTicks)
        {
            _sourceLifetimeTicks = sourceLifetimeTicks;
        }

        public int Depth { get; private set; }
        public int SourceCount { get { return _sources.Count; } }
        public bool IsPlayerDamageActive { get { return Depth > 0; } }
        public bool IsReflectionActive { get { return _reflectionScopes.Count > 0; } }

        public void BeginReflection(bool playerReflector)
        {
            _reflectionScopes.Add(playerReflector);
        }

        public void EndReflection()
        {
            if (_reflectionScopes.Count > 0)
            {
                _reflectionScopes.RemoveAt(_reflectionScopes.Count - 1);
            }
        }

        /// <summary>
        /// Checks in order: damage to the player is never announced; inside a reflection, the
        /// innermost scope's flag decides; with an unknown attacker, any open player scope decides;
        /// otherwise the attacker decides.
        /// </summary>
        public bool ShouldAnnounceDamage(bool targetIsPlayer, bool attackerKnown, bool attackerIsPlayer)
        {
            if (targetIsPlayer)
            {
                return false;
            }

            if (IsReflectionActive)
            {
                return _reflectionScopes[_reflectionScopes.Count - 1];
            }

            if (!attackerKnown)
            {
                return IsPlayerDamageActive;
            }

            return attackerIsPlayer;
        }

        public void Reset()
        {
            _sources.Clear();
            _activeSourceScopes.Clear();
            _reflectionScopes.Clear();
            _lastCleanupTicks = 0L;
            Depth = 0;
        }

        public void BeginUnscoped()
        {
            Depth += 1;
        }

        public bool EndUnscoped()
        {
            if (Depth <= 0)
            {
                return false;
            }

            Depth -= 1;
            return true;
        }

        public void MarkSource(int id, long nowTicks)
        {
            Cleanup(nowTicks);
            // Marking an id again replaces its expiry, so a mark made at 1,000 with lifetime 500
            // and renewed at 1,200 lasts until 1,700.
            _sources[id] = nowTicks + _sourceLifetimeTicks;
        }

        /// <summary>
        /// Drops the mark and closes every owned scope still open for the id at once, lowering
        /// Depth by that count but not below zero; returns the number of scopes closed.
        /// </summary>
        public int ClearSource(int id)
        {
            _sources.Remove(id);

            int active;
            if (!_activeSourceScopes.TryGetValue(id, out active) || active <= 0)
            {
                return 0;
            }

            _activeSourceScopes.Remove(id);
            Depth -= active;
            if (Depth < 0)
            {
                Depth = 0;
            }

            return active;
        }

        public bool IsMarked(int id, long nowTicks)
        {
            Cleanup(nowTicks);
            long expiry;
            if (!_sources.TryGetValue(id, out expiry))
            {
                return false;
            }
            // Expired marks that Cleanup has not yet pruned still fail here, because the expiry is
            // compared with the current time.
            return expiry >= nowTicks;
        }

        /// <summary>
        /// Opens an owned scope only for a source that is currently marked. Nested scopes for one
        /// id stack, and each needs its own EndOwnedScope.
        /// </summary>
        public bool TryBeginOwnedScope(int id, long nowTicks)
        {
            if (!IsMarked(id, nowTicks))
            {
                return false;
            }

            int active;
            _activeSourceScopes.TryGetValue(id, out active);
            _activeSourceScopes[id] = active + 1;
            Depth += 1;
            return true;
        }

        public bool EndOwnedScope(int id)
        {
            int active;
            if (!_activeSourceScopes.TryGetValue(id, out active) || active <= 0)
            {
                return false;
            }

            if (active == 1)
            {
                _activeSourceScopes.Remove(id);
            }
            else
            {
                _activeSourceScopes[id] = active - 1;
            }

            if (Depth > 0)
            {
                Depth -= 1;
            }

            return true;
        }

        /// <summary>
        /// Runs at most once per 50,000,000 ticks: after a run at 100,000,000, calls before
        /// 150,000,000 return 0. A zero _lastCleanupTicks, as after Reset, forces a run. Returns
        /// how many expired marks were removed.
        /// </summary>
        public int Cleanup(long nowTicks)
        {
            if (_lastCleanupTicks != 0L && nowTicks - _lastCleanupTicks < 50000000L)
            {
                return 0;
            }

            _lastCleanupTicks = nowTicks;
            // Keys are gathered first because a Dictionary cannot be modified while it is being
            // enumerated.
            var remove = new List<int>();
            foreach (var item in _sources)
            {
                if (item.Value < nowTicks)
                {
                    remove.Add(item.Key);
                }
            }

            for (var i = 0; i < remove.Count; i++)
            {
                _sources.Remove(remove[i]);
            }

            return remove.Count;
        }
    }
}
