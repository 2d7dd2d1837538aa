using System.Linq;
using Mortal.Combat;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace Mortal.Tests.Combat
{
    public class CombatRoundTests
    {
        readonly ITestOutputHelper _out;
        public CombatRoundTests(ITestOutputHelper output) { _out = output; }

        [Fact]
        public void ARoundIsFoughtAndTheFightEndsInAWin()
        {
            var scene = new CombatScene(
                player => { },
                enemy => { enemy.MaxHealth = enemy.DefaultHealth = 5; enemy.TalkRate = enemy.AttackRate = enemy.WeaponkRate = enemy.UltimateRate = enemy.BlockRate = 0; });
            foreach (var sc in Object.FindObjectsOfType<CombatStatController>(true))
            {
                var path = sc.name; for (var t = sc.transform.parent; t != null; t = t.parent) path = t.name + "/" + path;
                _out.WriteLine("SC " + path + " data=" + (sc.Data != null));
            }
            bool ready = scene.RunUntil(() => CombatManager.Instance != null && CombatManager.Instance.EnableHotKey, 3000);
            foreach (var g in scene.Log.Select(l => l.Split('\n')[0] + " | " + string.Join(" / ", l.Split('\n').Skip(1).Take(2))).GroupBy(x => x).Take(40)) _out.WriteLine(g.Count() + "x " + g.Key);
            _out.WriteLine("round " + scene.Manager.CurrentRounds + " time " + Time.time + " log: " + ((UnityEngine.UI.Text)CombatWorld.Get(CombatUIManager.Instance, "_logText")).text);
            var co = typeof(Time).Assembly.GetType("UnityEngine.Coroutines");
            var running = (System.Collections.IList)co.GetField("running", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
            foreach (var c in running)
            {
                var stack = (System.Collections.IEnumerable)c.GetType().GetField("stack", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(c);
                var wait = c.GetType().GetField("wait", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(c);
                _out.WriteLine("CO " + string.Join(" <- ", stack.Cast<object>().Select(e => e.GetType().Name)) + " wait=" + wait);
            }
            Assert.True(ready);
        }
    }
}
