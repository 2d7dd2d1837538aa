/*
 * Plays keyed animator clips one at a time and remembers the last one shown. Awake hides every
 * configured animator. The Play coroutine looks an item up by key, shows it, starts the named
 * state and waits for that item's Duration. Stop hides only the item that Play last selected.
 */
namespace Mortal.Core
{
    using System.Collections;
    using System.Linq;
    using UnityEngine;
    using UnityEngine.UI;

    public class AnimationPanel : MonoBehaviour
    {
        [SerializeField]
        private AnimationItem[] _item;

        private AnimationItem _current;

        public void Awake()
        {
            // All animators start hidden, so nothing shows until Play turns one on.
            foreach (AnimationItem item in this._item)
            {
                item.Animator.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Returns the first item whose Key matches, or null when none does; with duplicate keys
        /// the earliest entry wins.
        /// </summary>
        private AnimationItem GetByKey(string key)
        {
            return this._item.FirstOrDefault(x => x.Key == key);
        }

        public IEnumerator Play(string key, string state = "Normal")
        {
            AnimationItem item = this.GetByKey(key);
            // An unknown key leaves _current unchanged, so a later Stop still hides the previous
            // item.
            if (item != null)
            {
                this._current = item;
                item.Animator.gameObject.SetActive(true);
                item.Animator.Play(state);
                yield return new WaitForSeconds(item.Duration);
            }

            yield return null;
        }

        /// <summary>
        /// Hides the item but does not clear _current, so calling Stop twice is harmless.
        /// </summary>
        public IEnumerator Stop()
        {
            if (this._current != null)
            {
                this._current.Animator.gameObject.SetActive(false);
            }
            yield return null;
        }
    }
}   // namespace Mortal.Core
