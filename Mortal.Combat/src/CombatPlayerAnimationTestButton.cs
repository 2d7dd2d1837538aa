/*
 * Buttons that each play one CombatPlayerController animation. Every public method looks up the
 * controller, calls SetAnimationEnd on it, then runs the matching controller coroutine on this
 * button's own object. Nothing happens when no controller is found in the scene.
 */
using UnityEngine;

namespace Mortal.Combat
{
    public class CombatPlayerAnimationTestButton : MonoBehaviour
    {
        #region Variables
        private CombatPlayerController _controller; 
        #endregion

        #region Properties
        /// <summary>
        /// Searches the scene with FindObjectOfType on first use and caches the result. Unity's ==
        /// null also holds for a destroyed object, so a destroyed controller triggers a new search,
        /// and a miss is retried on every access.
        /// </summary>
        private CombatPlayerController Controller
        {
            get
            {
                if (_controller == null)
                {
                    _controller = FindObjectOfType<CombatPlayerController>();
                }
                return _controller;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// 嘴砲
        /// </summary>
        public void Curse()
        {
            if (Controller != null)
            {
                // Every method here calls SetAnimationEnd before starting its coroutine. The
                // coroutine runs on this button, so disabling or destroying the button stops it.
                Controller.SetAnimationEnd();
                StartCoroutine(Controller.Curse(0));
            }
        }


        /// <summary>
        /// 攻擊
        /// </summary>
        public void Attack()
        {
            if (Controller != null)
            {
                Controller.SetAnimationEnd();
                // new int[1] is a one-element array holding 0. An empty string goes where Weapon
                // and Ultiamte forward their overrideAnim.
                StartCoroutine(Controller.Attack(new int[1], true, ""));
            }
        }

        /// <summary>
        /// 暗器
        /// </summary>
        public void Weapon(string overrideAnim)
        {
            if (Controller != null)
            {
                Controller.SetAnimationEnd();
                StartCoroutine(Controller.Weapon(0, true, overrideAnim));
            }
        }

        /// <summary>
        /// 備揍
        /// </summary>
        public void Block()
        {
            if (Controller != null)
            {
                Controller.SetAnimationEnd();
                StartCoroutine(Controller.Block(0));
            }
        }

        /// <summary>
        /// 受傷
        /// </summary>
        public void Hurt()
        {
            if (Controller != null)
            {
                Controller.SetAnimationEnd();
                StartCoroutine(Controller.Hurt());
            }
        }
        
        /// <summary>
        /// 死亡
        /// </summary>
        public void Die()
        {
            if (Controller != null)
            {
                Controller.SetAnimationEnd();
                StartCoroutine(Controller.Die(0));
            }
        }

        /// <summary>
        /// 閃避
        /// </summary>
        public void Dodge()
        {
            if (Controller != null)
            {
                Controller.SetAnimationEnd();
                StartCoroutine(Controller.Dodge());
            }
        }

        /// <summary>
        /// 平手
        /// </summary>
        public void Parry()
        {
            if (Controller != null)
            {
                Controller.SetAnimationEnd();
                StartCoroutine(Controller.Parry());
            }
        }

        /// <summary>
        /// 絕招
        /// </summary>
        public void Ultiamte(string overrideAnim)
        {
            if (Controller != null)
            {
                Controller.SetAnimationEnd();
                // Same arguments as Attack, except that overrideAnim is passed through from the
                // caller.
                StartCoroutine(Controller.Ultimate(new int[1], true, overrideAnim));
            }
        } 
        #endregion
    }
}
