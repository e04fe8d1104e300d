/*
 * These tests send packages and spawn entities through the shared fixture, then read back what the
 * mod left behind: the newest trace line, the healthbar objects under an entity, an entity's
 * speeds, scale and health, and the class list. Each test starts from a fresh world, so no
 * expectation depends on another test's entities.
 */
using _7DaysToDie_ExtraMod;
using _7DaysToDie_ExtraMod.NetPackages;

using UnityEngine;
using UnityEngine.UI;

using Xunit;

namespace Tests
{
    /// <summary>The debug trace, the healthbars, the entity presets and the entity class template.</summary>
    public class GameTests : ModTest
    {
        /// <summary>
        /// This reads the slot at currentDebug, so it relies on currentDebug pointing at the entry
        /// written last. The full-trace test below shows that this holds.
        /// </summary>
        private static string Newest() => DebuggerMode.DebugLogs[DebuggerMode.currentDebug];

        [Fact]
        public void DebugModeRecordsWrittenPackagesLeavingNoisyOnesToZAndAddedEntities()
        {
            // While debug is on, writing a package records its type name. The kill package is
            // recorded in full. A weather package is skipped unless Z is held, so the kill entry
            // stays newest until the second weather send.
            Utils.IsDebug = true;
            Send(new NetPackageEntityKill().Setup(99));
            Assert.Equal("Writing 4 _7DaysToDie_ExtraMod.NetPackages.NetPackageEntityKill", Newest());
            Send(new NetPackageWeather());
            Assert.Equal("Writing 4 _7DaysToDie_ExtraMod.NetPackages.NetPackageEntityKill", Newest());
            Input.SetKeys(new[] { KeyCode.Z });
            Send(new NetPackageWeather());
            // Clearing the keys keeps Z from counting as held in later frames.
            Input.SetKeys(new KeyCode[0]);
            Assert.Equal("Writing 0 NetPackageWeather", Newest());

            // Adding an entity to the world is traced too, with its name, class and id.
            EntityAlive bob = Spawn(typeof(EntityZombie), "Bob", 100);
            Assert.Equal($"OnAddedToWorld : Entity Bob[Zombie] {bob.entityId}", Newest());
            Utils.IsDebug = false;
            // With debug off, the kill package leaves the trace alone, so the entity entry is
            // still the newest.
            Send(new NetPackageEntityKill().Setup(99));
            Assert.StartsWith("OnAddedToWorld", Newest());
        }

        [Fact]
        public void AFullTraceKeepsItsFirstMessagesAndOverwritesItsLastSlot()
        {
            // Starting three slots before the end, "a" lands at maxDebug-2 and "b" at maxDebug-1.
            // Then currentDebug cannot move past maxDebug-1, so "c" overwrites "b" there.
            DebuggerMode.currentDebug = DebuggerMode.maxDebug - 3;
            DebuggerMode.DebugItem("a");
            DebuggerMode.DebugItem("b");
            DebuggerMode.DebugItem("c");
            Assert.Equal(DebuggerMode.maxDebug - 1, DebuggerMode.currentDebug);
            Assert.Equal("a", DebuggerMode.DebugLogs[DebuggerMode.maxDebug - 2]);
            Assert.Equal("c", DebuggerMode.DebugLogs[DebuggerMode.maxDebug - 1]);
        }

        [Fact]
        public void AHealthbarShowsHealthAndDamageResizesIt()
        {
            EntityAlive bob = Spawn(typeof(EntityZombie), "Bob", 100);
            // GetEntityID gives the target id for a damage package and -1 for null.
            var damage = new NetPackageDamageEntity().Setup(bob.entityId, new DamageResponse { Strength = 30 });
            Assert.Equal((bob.entityId, -1), (Utils.GetEntityID(damage), Utils.GetEntityID(null)));
            Send(damage);
            Assert.Equal(70, bob.Health);
            // The path Healthbar, then child 0, then child 0 reaches the value bar. Its first
            // child holds the label.
            Transform value = bob.transform.Find("Healthbar").GetChild(0).GetChild(0);
            Assert.Equal("70 / 100", value.GetChild(0).GetComponent<Text>().text);
            // 30 damage on 100 health leaves 70, so the bar is 0.7 of HBWidth wide, checked to
            // three decimals.
            Assert.Equal(HealthbarSystem.HBWidth * 0.7f, value.GetComponent<RectTransform>().sizeDelta.x, 3);
        }

        [Fact]
        public void PlayersAndTradersGetNoBarAndASleepersBarShowsOnWakingAndHidesAtZero()
        {
            Assert.Null(player.transform.Find("Healthbar"));
            Assert.Null(Spawn(typeof(EntityTrader), "Tom", 100).transform.Find("Healthbar"));

            // A sleeper gets a bar that starts inactive. Waking it shows the bar, and 50 damage
            // brings its 50 health to 0, which hides the bar again.
            EntityAlive sleeper = Spawn(typeof(EntityZombie), "Sleeper", 50, sleeping: true);
            GameObject bar = sleeper.transform.Find("Healthbar").gameObject;
            Assert.False(bar.activeSelf);
            sleeper.ConditionalTriggerSleeperWakeUp();
            Assert.True(bar.activeSelf);
            Send(new NetPackageDamageEntity().Setup(sleeper.entityId, new DamageResponse { Strength = 50 }));
            Assert.False(bar.activeSelf);
        }

        [Fact]
        public void PresetsFollowTheBaseHealthAndApplySetsSpeedsScaleAndHealth()
        {
            // The presets are pinned by their results: BigSlow turns 100 into 125. SmallFast gives
            // 15 even from 1000, so health is not one fixed factor across presets.
            Assert.Equal(125f, EntityModifier.BigSlow(100).health);
            Assert.Equal(134.5f, EntityModifier.SuperBig(100).health, 3);
            Assert.Equal(15f, EntityModifier.SmallFast(1000).health);

            EntityAlive bob = Spawn(typeof(EntityZombie), "Bob", 100);
            // SuperSprint sets all three speeds to 15, the scale to 0.85, and both current and
            // maximum health to 30.
            EntityModifier.SuperSprint(100).Apply(bob.entityId);
            Assert.Equal((15f, 15f, 15f), (bob.moveSpeed, bob.moveSpeedAggro, bob.moveSpeedAggroMax));
            Assert.Equal(0.85f, bob.transform.localScale.x);
            Assert.Equal((30, 30f), (bob.Health, bob.Stats.Health.Max));
        }

        private class TestClass : EntityClassManager
        {
            /// <summary>
            /// A fixed name lets the test find the class in EntityClass.list by that name's hash.
            /// </summary>
            public override string className => "quavelorTestClass";
            public override EntityClass CreateClass() => new EntityClass();
        }

        [Fact]
        public void InitStoresTheClassUnderTheHashOfItsNameAndLogsAnError()
        {
            // EntityClass.list is static, so any entry from an earlier run is removed first.
            EntityClass.list.Remove("quavelorTestClass".GetHashCode());
            var manager = new TestClass();
            manager.Init();
            Assert.Same(manager._class, EntityClass.list["quavelorTestClass".GetHashCode()]);
            // A second Init under the same name logs the failure and keeps the first class in
            // place.
            new TestClass().Init();
            Assert.Contains("Failed to create class", log.ToString());
            Assert.Same(manager._class, EntityClass.list["quavelorTestClass".GetHashCode()]);
        }
    }
}
