using UnityEngine;

namespace Mortal.Battle
{
    /// <summary>
    /// 狀態。實作「狀態模式」(State Pattern)。
    /// 使用範例：<see cref="Character.Character"/>。
    /// </summary>
    public abstract class State : IState
    {
        /// <summary>
        /// 進入狀態。
        /// </summary>
        public virtual void OnEnter() { }
        /// <summary>
        /// 更新狀態。
        /// </summary>
        public virtual void OnUpdate() { }
        /// <summary>
        /// FixedUpdate。
        /// 只有需要在 FixedUpdate 時更新狀態的類別才需實作。
        /// </summary>
        public virtual void OnFixedUpdate() { }
        /// <summary>
        /// 離開狀態。
        /// </summary>
        public virtual void OnExit() { }
        /// <summary>
        /// 可否轉移狀態。
        /// </summary>
        public bool CanTransition { get; set; }
    }
}
