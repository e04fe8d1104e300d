/*
 * Each test sends one package to a zombie spawned for that test and checks the effect on the
 * entity, the world or the mod's static tables. The last test shows that a package's name must be
 * registered for it to be read back.
 */
using System.IO;

using _7DaysToDie_ExtraMod;
using _7DaysToDie_ExtraMod.NetPackages;

using UnityEngine;

using Xunit;

namespace Tests
{
    /// <summary>Each package is sent through the connection manager: written, read back by its registered name and processed.</summary>
    public class PackageTests : ModTest
    {
        private readonly EntityAlive bob;

        /// <summary>
        /// This runs after the base constructor has reset the world, so Bob is in the new world.
        /// </summary>
        public PackageTests()
        {
            bob = Spawn(typeof(EntityZombie), "Bob", 100);
        }

        [Fact]
        public void ColorTintsTheModel()
        {
            // The first four numbers give the red, green, blue and alpha values that the model's
            // shared material ends up with.
            Send(new NetPackageEntityColor().Setup(bob.entityId, 1, 0, 0.5f, 1, true));
            Assert.Equal(new Color(1, 0, 0.5f, 1), Colour(bob));
        }

        [Fact]
        public void ScaleScales()
        {
            Send(new NetPackageEntityScale().Setup(bob.entityId, 2.5f));
            Assert.Equal(2.5f, bob.transform.localScale.x);
        }

        [Fact]
        public void TeleportMoves()
        {
            Send(new NetPackageEntityTeleportQuavelor().Setup(bob.entityId, 1, 2, 3));
            Assert.Equal(new Vector3(1, 2, 3), bob.position);
        }

        [Fact]
        public void KillKillsAndAnUnknownIdChangesNothing()
        {
            // No entity has id 999, so Bob's health stays at 100.
            Send(new NetPackageEntityKill().Setup(999));
            Assert.Equal(100, bob.Health);
            Send(new NetPackageEntityKill().Setup(bob.entityId));
            Assert.Equal(0, bob.Health);
        }

        [Fact]
        public void GravitySetsTheWorldsGravity()
        {
            // Physics.gravity is global, so it is restored afterwards to keep later tests
            // unaffected.
            Vector3 before = Physics.gravity;
            Send(new NetPackageGravity().Setup(-2));
            Assert.Equal(new Vector3(0, -2, 0), Physics.gravity);
            Physics.gravity = before;
        }

        [Fact]
        public void CustomLogsItsText()
        {
            Send(new NetPackageCustom().Setup("hello from a peer"));
            Assert.Contains("hello from a peer", log.ToString());
        }

        [Fact]
        public void ModifyItemEffectSetsTheEffectOfAKnownItem()
        {
            // Constructing the item makes "testGun" known. The second send names an item that does
            // not exist and leaves the effects unchanged.
            var item = new ItemClass("testGun");
            Send(new NetPackageModifyItemEffect().Setup("testGun", "DamageBonus", 2.5f));
            Send(new NetPackageModifyItemEffect().Setup("noSuchItem", "DamageBonus", 9));
            Assert.Equal(2.5f, item.Effects["DamageBonus"]);
        }

        [Fact]
        public void SetModifierKeepsTheNewestModifierAndAppliesIt()
        {
            // The second modifier replaces the first in Core.entityCache. Its speeds, 0.5 scale
            // and 60 health are what the entity ends up with, with current and maximum health both
            // set to 60.
            Send(new NetPackageEntitySetModifier().Setup(bob.entityId, 1, 1, 1, 1, 10));
            Send(new NetPackageEntitySetModifier().Setup(bob.entityId, 3, 4, 5, 0.5f, 60));
            Assert.Equal(60f, Core.entityCache[bob.entityId].health);
            Assert.Equal((3f, 4f, 5f), (bob.moveSpeed, bob.moveSpeedAggro, bob.moveSpeedAggroMax));
            Assert.Equal(0.5f, bob.transform.localScale.x);
            Assert.Equal((60, 60f), (bob.Health, bob.Stats.Health.Max));
        }

        [Fact]
        public void SetTrapdoorStoresTheFlag()
        {
            Send(new NetPackageEntitySetTrapdoor().Setup(bob.entityId, true));
            // The flag is stored in Core.entityTrapdoor under the entity id.
            Assert.True(Core.entityTrapdoor[bob.entityId]);
        }

        [Fact]
        public void APackageNotRegisteredCannotBeReceived()
        {
            // With the name removed, reading the package back throws InvalidDataException before
            // processing, so its text never reaches the log.
            NetPackageManager.knownPackageTypes.Remove(nameof(NetPackageCustom));
            try
            {
                Assert.Throws<InvalidDataException>(() => Send(new NetPackageCustom().Setup("lost")));
                Assert.DoesNotContain("lost", log.ToString());
            }
            finally
            {
                // The registration is restored so later tests, which run one at a time, can still
                // receive this package.
                NetPackageManager.knownPackageTypes[nameof(NetPackageCustom)] = typeof(NetPackageCustom);
            }
        }
    }
}
