/*
 * Checks that an event asset's Raise reaches a listener's UnityEvent only while the listener's
 * object is active. Also checks that enum members map to their string keys and back through
 * GetStringValue and TryParseByStringValue.
 */
using Mortal.Core;
using OBB.Framework.Extensions;
using OBB.Framework.Utils;
using UnityEngine;
using Xunit;

namespace Mortal.Tests.Core
{
    public class FrameworkTests
    {
        [Fact]
        public void EventRaiseReachesEnabledListenersOnly()
        {
            HostLoop.Reset();
            var evt = ScriptableObject.CreateInstance<RelationshipStatEvent>();
            var stat = ScriptableObject.CreateInstance<RelationshipStat>();
            RelationshipStat heard = null;
            var response = new RelationshipStatUnityEvent();
            response.AddListener(s => heard = s);

            var go = new GameObject("listener");
            // The listener's fields are set while its object is inactive, so they are in place
            // before the object is enabled.
            go.SetActive(false);
            var listener = go.AddComponent<RelationshipStatEventListener>();
            Set(listener, "_event", evt);
            Set(listener, "_response", response);
            go.SetActive(true);

            evt.Raise(stat);
            Assert.Same(stat, heard);

            heard = null;
            // Deactivating the object is the only change before the second Raise, which must not
            // reach the listener.
            go.SetActive(false);
            evt.Raise(stat);
            Assert.Null(heard);
        }

        [Fact]
        public void StringValueGivesKeyAndParsesBack()
        {
            Assert.Equal("brother1", RelationshipStatType.大師兄.GetStringValue());
            Assert.True(EnumUtils.TryParseByStringValue("brother1", out RelationshipStatType type));
            Assert.Equal(RelationshipStatType.大師兄, type);

            // 無 has no StringValue: it gives none and no text parses to it.
            Assert.Null(PositionType.無.GetStringValue());
            // A failed parse still leaves position at 無, which the next assert checks.
            Assert.False(EnumUtils.TryParseByStringValue("nobody", out PositionType position));
            Assert.Equal(PositionType.無, position);
        }
    }
}
