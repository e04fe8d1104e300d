/*
 * These tests press keys through whole frames and then inspect the screen with Dump and Click. The
 * F2 menu toggles and is rebuilt after closing, its debug switch changes Utils.IsDebug, and the
 * editor recolours and modifies the zombies but not the player.
 */
using _7DaysToDie_ExtraMod;
using _7DaysToDie_ExtraMod.UI;

using UnityEngine;

using Xunit;

namespace Tests
{
    /// <summary>The debug menu (F2) and the editor (Z with F2), driven through Core.OnUpdate and clicks.</summary>
    public class ScreenTests : ModTest
    {
        [Fact]
        public void F2CreatesHidesShowsAndAfterCloseRebuildsTheDebugMenu()
        {
            // The first F2 builds the menu and opens it. Later presses only toggle isOpen on the
            // same instance.
            Press(KeyCode.F2);
            DebugMenu menu = core.debugMenu;
            Assert.True(menu.isValid && menu.isOpen);
            Assert.Contains("Quavelor-DebugMenu", Screen.Dump());
            Press(KeyCode.F2);
            Assert.False(menu.isOpen);
            Press(KeyCode.F2);
            Assert.True(menu.isOpen);

            // Close invalidates the menu, and the next F2 builds a new one into core.debugMenu.
            Assert.True(Screen.Click("Close"));
            Assert.False(menu.isValid);
            Press(KeyCode.F2);
            Assert.True(core.debugMenu.isValid && core.debugMenu.isOpen);
        }

        [Fact]
        public void TheDebugSwitchTurnsDebugOnAndTheMenuShowsTheNewestTrace()
        {
            Press(KeyCode.F2);
            Assert.True(Screen.Click("Debug :"));
            Assert.True(Utils.IsDebug);
            Assert.Contains("\"Debug : True\"", Screen.Dump());

            DebuggerMode.DebugItem("the newest message");
            // The menu text picks up new trace lines only on the next frame.
            Frames(1);
            Assert.Contains("\"the newest message\"", Screen.Dump());
        }

        [Fact]
        public void TheEditorColoursAndModifiesTheZombiesAndNotThePlayer()
        {
            EntityAlive bob = Spawn(typeof(EntityZombie), "Bob", 100);
            EntityAlive ann = Spawn(typeof(EntityZombie), "Ann", 200);
            // Holding Z with F2 opens the editor instead of the debug menu.
            Press(KeyCode.Z, KeyCode.F2);
            Assert.True(core.editorScript.isOpen);
            Assert.False(core.debugMenu?.isValid ?? false);

            Assert.True(Screen.Click("violet"));
            // "violet" is the second entry of Core.Colors. Both zombies take it, and the player
            // keeps white.
            Assert.Equal(Core.Colors[1].Item2, Colour(bob));
            Assert.Equal(Core.Colors[1].Item2, Colour(ann));
            Assert.Equal(Color.white, Colour(player));

            Assert.True(Screen.Click("BigSlow"));
            // BigSlow takes Bob's 100 health to 125 and Ann's 200 to 250, with speed 0.25 and
            // scale 1.25. The player keeps speed 1 and 100 health.
            Assert.Equal((0.25f, 1.25f, 125), (bob.moveSpeed, bob.transform.localScale.x, bob.Health));
            Assert.Equal(250, ann.Health);
            Assert.Equal((1f, 100), (player.moveSpeed, player.Health));
        }
    }
}
