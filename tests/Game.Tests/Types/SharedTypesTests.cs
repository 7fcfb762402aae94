/*
 * Checks shared utilities against the engine's simulated clock, which is reset before and after
 * every test so that time and scene state don't carry over. It covers throttling, object pooling,
 * parallel coroutines, seeded randoms, UTC reset times, JSON round trips of a serializable enum
 * and a leaderboard dictionary, and short score formatting. Timed tests advance Engine.Run by
 * fixed steps and assert the state between them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Jalbelio.Framework.MHRandom;
using Jalbelio.Leaderboard;
using Jalbelio.Utils;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests.Types
{
    public class SharedTypesTests : IDisposable
    {
        public SharedTypesTests()
        {
            Engine.Reset();
        }

        public void Dispose()
        {
            Engine.Reset();
        }

        [Fact]
        public void ThrottleRunsOnceWithinThrottleTimeAndAgainAfterIt()
        {
            int calls = 0;
            // With a 0.5 s window, the trigger at 0 s runs and the one at 0.2 s is dropped. The
            // one at 0.6 s (0.2 + 0.4) falls outside the window and runs again.
            var throttle = new ThrottleCallback(() => calls++, "test") { throttleTime = 0.5f };

            throttle.Trigger();
            Engine.Run(0.2f);
            throttle.Trigger();
            Assert.Equal(1, calls);
            // ignoredTrigger reports that the latest trigger was dropped, and it clears on the
            // next one that runs.
            Assert.True(throttle.ignoredTrigger);

            Engine.Run(0.4f);
            throttle.Trigger();
            Assert.Equal(2, calls);
            Assert.False(throttle.ignoredTrigger);
        }

        [Fact]
        public void PoolReusesReleasedInstancesAndKeepsThemInactive()
        {
            var prefab = new GameObject("Card");
            PoolManager.WarmPool(prefab, 2);
            // This count after warming is the baseline. Spawning the two warmed instances must
            // leave it unchanged.
            int warmed = PoolManager.Instance.root.childCount;

            GameObject first = PoolManager.SpawnObject(prefab);
            GameObject second = PoolManager.SpawnObject(prefab);
            Assert.NotSame(first, second);
            Assert.True(first.activeSelf);
            Assert.Equal(warmed, PoolManager.Instance.root.childCount);

            PoolManager.ReleaseObject(first);
            // A second release of the same instance must not queue it twice. The spawns that
            // follow hand it out once and then a new instance.
            PoolManager.ReleaseObject(first);
            Assert.False(first.activeSelf);
            Assert.Same(PoolManager.Instance.root, first.transform.parent);

            Assert.Same(first, PoolManager.SpawnObject(prefab));
            GameObject third = PoolManager.SpawnObject(prefab);
            Assert.NotSame(first, third);
            Assert.NotSame(second, third);
        }

        [Fact]
        public void ParallelCoroutinesWaitForTheLongestSubtask()
        {
            var owner = new GameObject("Owner").AddComponent<Owner>();
            var parallel = new ParallelCoroutines(owner);
            var finished = new List<int>();
            bool allDone = false;
            // The subtasks take 0.1 s and 0.5 s, so after 0.3 s only the first has finished and
            // WaitForAll is still waiting.
            parallel.StartSubtask(Wait(0.1f, () => finished.Add(1)));
            parallel.StartSubtask(Wait(0.5f, () => finished.Add(2)));
            // Then wraps WaitForAll, so allDone turns true only once every subtask has finished.
            owner.StartCoroutine(Then(parallel.WaitForAll(), () => allDone = true));

            Engine.Run(0.3f);
            Assert.Equal(new[] { 1 }, finished);
            Assert.False(allDone);
            Assert.True(Engine.RunUntil(() => allDone, 1f));
            Assert.Equal(new[] { 1, 2 }, finished);
        }

        private class Owner : MonoBehaviour { }

        private static IEnumerator Wait(float seconds, Action done)
        {
            yield return new WaitForSeconds(seconds);
            done();
        }

        private static IEnumerator Then(IEnumerator first, Action done)
        {
            yield return first;
            done();
        }

        [Fact]
        public void SeededRandomRepeatsItsSequenceAndKeepsItsBounds()
        {
            var a = new MHRandom(1234);
            var b = new MHRandom(1234);
            var other = new MHRandom(1235);
            var seen = new HashSet<int>();
            bool differs = false;
            // Over 2000 draws, equal seeds must give the same sequence and seed 1235 must differ
            // at least once. Range(0, 9) must stay within 0..9 and produce all 10 values, so its
            // upper bound is inclusive.
            for (int i = 0; i < 2000; i++)
            {
                int value = a.Range(0, 9);
                Assert.Equal(value, b.Range(0, 9));
                Assert.InRange(value, 0, 9);
                differs |= other.Range(0, 9) != value;
                seen.Add(value);
            }
            Assert.True(differs);
            Assert.Equal(10, seen.Count);

            Assert.Equal(RandomUtils.Range(0, 100, 77), RandomUtils.Range(0, 100, 77));
            for (int seed = 0; seed < 200; seed++)
            {
                // RandomUtils.Range treats its upper bound as exclusive, so (1, 3) gives only 1 or
                // 2. This is unlike MHRandom.Range above.
                Assert.InRange(RandomUtils.Range(1, 3, seed), 1, 2);
            }
        }

        [Fact]
        public void DailyResetIsTheNextUtcMidnight()
        {
            int noon = DateTimeUtil.GetUnixTimestampUtc(new DateTime(2020, 3, 1, 12, 0, 0, DateTimeKind.Utc));
            // From noon UTC, the next reset is the following UTC midnight, which is 12 * 3600 =
            // 43200 seconds later.
            DateTime reset = DateTimeUtil.GetResetTimeForTimeStamp(noon);
            Assert.Equal(new DateTime(2020, 3, 2, 0, 0, 0, DateTimeKind.Utc), reset);
            Assert.Equal(noon + 12 * 3600, DateTimeUtil.GetUnixTimestampUtc(reset));
            // Converting the date timestamp back must give the start of today in UTC.
            Assert.Equal(DateTime.UtcNow.Date, DateTimeUtil.UnixTimeStampToDateTimeUtc(DateTimeUtil.GetUnixTimestampDate()));
        }

        [Serializable]
        public sealed class Suit : SerializableEnumBase<Suit, int>
        {
            public Suit() { }
            private Suit(int value, string name) : base(value, name) { }
            public static readonly Suit Hearts = new Suit(1, "hearts");
        }

        [Serializable]
        public class Holder { public Suit suit; }

        [Fact]
        public void SerializedCopiesKeepTheirNameAndPairs()
        {
            var holder = JsonUtility.FromJson<Holder>(JsonUtility.ToJson(new Holder { suit = Suit.Hearts }));
            // The deserialized suit is a new object, not Hearts itself, so only its
            // SerializedValue "hearts" carries over; a reference comparison with Hearts would
            // fail.
            Assert.NotSame(Suit.Hearts, holder.suit);
            Assert.Equal("hearts", holder.suit.SerializedValue);

            // As the tower leaderboard keeps its last results in the prefs.
            var dictionary = new LastLeaderboardDataDictionary();
            dictionary.Add(LeaderboardTypes.Types.TOWER_HOF, new LastLeaderboardData { lastLeaderboardRank = 1 });
            dictionary.Add(LeaderboardTypes.Types.TOWER_DAILY, new LastLeaderboardData { lastLeaderboardRank = 2 });
            // Adding TOWER_HOF again replaces its entry. The copy therefore has 2 keys, the HOF
            // score is 1500, and the keys keep the order in which they were first added.
            dictionary.Add(LeaderboardTypes.Types.TOWER_HOF, new LastLeaderboardData { lastLeaderboardRank = 3, lastLeaderboardScore = 1500 });

            var copy = JsonUtility.FromJson<LastLeaderboardDataDictionary>(JsonUtility.ToJson(dictionary));
            Assert.Equal(2, copy.Count());
            Assert.Equal(1500, copy[LeaderboardTypes.Types.TOWER_HOF].lastLeaderboardScore);
            Assert.Equal(new List<LeaderboardTypes.Types> { LeaderboardTypes.Types.TOWER_HOF, LeaderboardTypes.Types.TOWER_DAILY }, copy.Keys());
        }

        [Fact]
        public void ScoresShortenWithTheirUnit()
        {
            // Values of a thousand and above are cut to one decimal with a unit: 1500 becomes
            // "1.5k" and 2500000 becomes "2.5 mil", while 999 stays unchanged.
            Assert.Equal("1.5k", 1500L.DoubleToShortStringSmallLocalized(FormattingUtils.EN_US));
            Assert.Equal("2.5 mil", 2500000L.DoubleToShortStringSmallLocalized(FormattingUtils.EN_US));
            Assert.Equal("999", 999L.DoubleToShortStringSmallLocalized(FormattingUtils.EN_US));
        }
    }
}
