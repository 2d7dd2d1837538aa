/*
 * Logs two inspector-set GameTime values and their ==, <= and >= results. It then advances the
 * first value by one round and logs it again, so the operators and NextRound can be checked by
 * eye.
 */
namespace Mortal.Core
{
    using UnityEngine;

    public class TestGameDateTime : MonoBehaviour
    {
        [SerializeField]
        private int _rounds;
        [SerializeField]
        private GameTime _time1;
        [SerializeField]
        private GameTime _time2;

        private void Start()
        {
            Debug.Log($"時間1 第{this._time1.Year}年 {this._time1.Month}月{this._time1.Stage}");
            Debug.Log($"時間2 第{this._time2.Year}年 {this._time2.Month}月{this._time2.Stage}");

            Debug.Log($"time1 == time2 ?  {this._time1 == this._time2}");
            Debug.Log($"time1 <= time2 ?  {this._time1 <= this._time2}");
            Debug.Log($"time1 >= time2 ?  {this._time1 >= this._time2}");

            // The value logged next is _time1 after NextRound.
            this._time1.NextRound();

            Debug.Log($"時間1 第{this._time1.Year}年 {this._time1.Month}月{this._time1.Stage}");
        }
    }
}
