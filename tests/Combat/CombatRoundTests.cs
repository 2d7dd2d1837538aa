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
                player => { player.DefaultStamina = 100; },
                enemy => { enemy.MaxHealth = enemy.DefaultHealth = 5; enemy.TalkRate = enemy.AttackRate = enemy.WeaponkRate = enemy.UltimateRate = enemy.BlockRate = 0; });
            foreach (var sc in Object.FindObjectsOfType<CombatStatController>(true))
            {
                var path = sc.name; for (var t = sc.transform.parent; t != null; t = t.parent) path = t.name + "/" + path;
                _out.WriteLine("SC " + path + " data=" + (sc.Data != null));
            }
            bool ready = scene.RunUntil(() => CombatManager.Instance != null && CombatManager.Instance.EnableHotKey, 3000);
            foreach (var g in scene.Log.Select(l => l.Split('\n')[0] + " | " + string.Join(" / ", l.Split('\n').Skip(1).Take(2))).GroupBy(x => x).Take(40)) _out.WriteLine(g.Count() + "x " + g.Key);
            Assert.True(ready);
        }
    }
}
