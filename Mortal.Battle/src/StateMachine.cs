using System;
using System.Collections.Generic;
using UnityEngine;

namespace Mortal.Battle
{
    /// <summary>
    /// 狀態機。由 CharacterStateMachine 建立並在 Update/FixedUpdate 驅動。
    /// Each Tick checks the any-state transitions first, then the current state's transitions in the
    /// order they were added; the first whose condition holds is taken. A transition is taken only
    /// while the current state's CanTransition is true, unless it is forced. A delayed transition is
    /// checked only after the current state has run for a random time between the min and max delay.
    /// </summary>
    public class StateMachine
    {
        private class Transition
        {
            public IState To;
            public Func<bool> Condition;
            public bool Delay;
            public bool Forced;
        }

        private readonly float _delayMin;
        private readonly float _delayMax;
        private readonly Dictionary<IState, List<Transition>> _transitions = new Dictionary<IState, List<Transition>>();
        private readonly List<Transition> _anyTransitions = new List<Transition>();
        private float _enterTime;
        private float _delay;

        public IState CurrentState { get; private set; }

        public StateMachine(float delayMin, float delayMax)
        {
            _delayMin = delayMin;
            _delayMax = delayMax;
        }

        public void AddTransition(IState from, IState to, Func<bool> condition, bool delay = false, bool forcedTransition = false)
        {
            if (!_transitions.TryGetValue(from, out var list))
            {
                list = new List<Transition>();
                _transitions[from] = list;
            }
            list.Add(new Transition { To = to, Condition = condition, Delay = delay, Forced = forcedTransition });
        }

        public void AddAnyTransition(IState to, Func<bool> condition)
        {
            _anyTransitions.Add(new Transition { To = to, Condition = condition });
        }

        public void SetState(IState state)
        {
            if (state == CurrentState) return;

            CurrentState?.OnExit();
            CurrentState = state;
            _enterTime = Time.time;
            _delay = UnityEngine.Random.Range(_delayMin, _delayMax);
            CurrentState.OnEnter();
        }

        public void Tick()
        {
            if (CurrentState == null) return;

            var next = FindTransition();
            if (next != null) SetState(next);

            CurrentState.OnUpdate();
        }

        public void FixedTick()
        {
            CurrentState?.OnFixedUpdate();
        }

        private IState FindTransition()
        {
            foreach (var transition in _anyTransitions)
            {
                if (transition.To != CurrentState && CanTake(transition)) return transition.To;
            }

            if (_transitions.TryGetValue(CurrentState, out var list))
            {
                foreach (var transition in list)
                {
                    if (CanTake(transition)) return transition.To;
                }
            }
            return null;
        }

        /// <summary>
        /// The condition runs before CanTransition is read, because some conditions unlock the
        /// current state themselves (CharacterStateTransition.NoHealth, PlayerStateTransition.CanDash).
        /// </summary>
        private bool CanTake(Transition transition)
        {
            if (transition.Delay && Time.time - _enterTime < _delay) return false;
            return transition.Condition() && (transition.Forced || CurrentState.CanTransition);
        }
    }
}
