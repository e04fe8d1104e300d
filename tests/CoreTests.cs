/*
 * Checks the mod end to end by driving it through the MelonLoader host: frames with held keys,
 * scene loads and quitting. The results are read from the objects left in the scene, the
 * registered net packages, the local player's played sequences and the captured log. The fields
 * core, player and log, and the helpers Press and Frames, come from the ModTest base class.
 * Several tests restore shared static state before they end, such as a removed package type, a
 * filtered buff, the Harmony patch on Console.ReadKey and the working directory, so that later
 * tests find it unchanged.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;

using _7DaysToDie_ExtraMod;
using _7DaysToDie_ExtraMod.NetPackages;

using HarmonyLib;

using MelonLoader;

using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

using Xunit;

namespace Tests
{
    public class CoreTests : ModTest
    {
        /// <summary>
        /// Finds by reflection every class in the mod's assembly that derives from NetPackage, so
        /// the count and the names follow the assembly itself and not a written list.
        /// </summary>
        private static Type[] ModPackages() => typeof(Core).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(NetPackage))).ToArray();

        [Fact]
        public void LoadRegistersTheNinePackagesAndStopsAtANameAlreadyThere()
        {
            Assert.Equal(9, ModPackages().Length);
            // Each type must be registered under its own class name; the Remove by nameof below
            // depends on that key.
            Assert.All(ModPackages(), t => Assert.Equal(t, NetPackageManager.knownPackageTypes[t.Name]));

            // With one name removed, registering again runs into the names still present. The log
            // line and the still-missing NetPackageGravity show that the failure is reported and
            // that the removed name stays unregistered. It is put back by hand so that other tests
            // see all nine.
            NetPackageManager.knownPackageTypes.Remove(nameof(NetPackageGravity));
            Core.AddNetEvents(true);
            Assert.Contains("Failed to add packages!", log.ToString());
            Assert.False(NetPackageManager.knownPackageTypes.ContainsKey(nameof(NetPackageGravity)));
            NetPackageManager.knownPackageTypes[nameof(NetPackageGravity)] = typeof(NetPackageGravity);
        }

        [Fact]
        public void UnloadRemovesThePackagesOnlyWhenTheModIsOnAndDestroysTheDebugMenu()
        {
            // F2 is pressed before core.debugMenu.canvas is read. The canvas is kept in a local
            // because Quit should destroy it, which then shows as == null.
            Press(KeyCode.F2);
            Canvas canvas = core.debugMenu.canvas;
            // With the mod switched off, quitting leaves every package registered but still
            // destroys the canvas.
            Utils.ModEnabled = false;
            MelonHost.Quit();
            Assert.All(ModPackages(), t => Assert.True(NetPackageManager.knownPackageTypes.ContainsKey(t.Name)));
            Assert.True(canvas == null);

            Utils.ModEnabled = true;
            // With the mod on, quitting removes all nine; AddNetEvents(true) registers them again
            // for the tests that follow.
            MelonHost.Quit();
            Assert.All(ModPackages(), t => Assert.False(NetPackageManager.knownPackageTypes.ContainsKey(t.Name)));
            Core.AddNetEvents(true);
        }

        [Fact]
        public void LateStartHidesTheInspectorAndKeepsAGlobalVolumeWithReflections()
        {
            MelonHost.LoadScene(2, "Elsewhere");
            Assert.True(UnityExplorer.Config.ConfigManager.Hide_On_Startup.Value);
            // Assert.Single also proves that exactly one volume exists, and that its profile holds
            // exactly one effect: screen-space reflections on the Ultra preset.
            PostProcessVolume volume = Assert.Single(Resources.FindObjectsOfTypeAll<PostProcessVolume>());
            Assert.True(volume.isGlobal);
            var reflections = Assert.IsType<ScreenSpaceReflections>(Assert.Single(volume.profile.settings));
            Assert.Equal(ScreenSpaceReflectionPreset.Ultra, reflections.preset.value);
        }

        [Fact]
        public void TheFirstGameSceneLooksForTheVersionLabelOneAndAHalfSecondsLater()
        {
            // Setting firstMainMenuLoad to false makes this SceneGame load log the first-load
            // message. The second load, which does not reset it, logs neither that message nor
            // anything about lblVersion.
            core.firstMainMenuLoad = false;
            MelonHost.LoadScene(1, "SceneGame");
            Assert.Contains("Scene SceneGame[1] was loaded!", log.ToString());
            Assert.Contains("First Main Menu Load", log.ToString());
            // Nothing about lblVersion is logged after 14 frames, but after 16 the not-found line
            // appears. With Frames' default frame time, the delayed lookup therefore falls between
            // those two points.
            Frames(14);
            Assert.DoesNotContain("lblVersion", log.ToString());
            Frames(2);
            Assert.Contains("lblVersion was not found!", log.ToString());

            // The log is cleared so that the next assertions see only the second load.
            log.GetStringBuilder().Clear();
            MelonHost.LoadScene(1, "SceneGame");
            Frames(20);
            Assert.DoesNotContain("First Main Menu Load", log.ToString());
            Assert.DoesNotContain("lblVersion", log.ToString());

            core.firstMainMenuLoad = false;
            MelonHost.LoadScene(1, "SceneGame");
            // Builds the version label's full path as a chain of root-down objects, each parented
            // to the one before. The lookup then finds it and logs nothing about lblVersion.
            Transform parent = null;
            foreach (string name in "UIRoot/GUI(Menu)/NGUI Camera/AnchorCenterCenter/lblVersion".Split('/'))
            {
                var node = new GameObject(name);
                node.transform.SetParent(parent);
                parent = node.transform;
            }
            Frames(20);
            Assert.Contains("First Main Menu Load", log.ToString());
            Assert.DoesNotContain("lblVersion", log.ToString());
        }

        [Fact]
        public void ControlBPlaysOnlyUnfilteredBuffsOnTheLocalPlayer()
        {
            foreach (string name in new[] { "buff_speed", "buff_bonusPP_complete", "buff_heal_complete", "buff_banned", "quest_start" })
            {
                GameEventManager.GameEventSequences[name] = new GameEventActionSequence { Name = name };
            }
            // filteredBuffs is static, so the added name is removed again before the assertions; a
            // failed assertion then cannot leave it in place for other tests.
            Core.filteredBuffs.Add("buff_banned");
            // B alone plays nothing. Ctrl+B, pressed 20 times, must play at least 20 sequences,
            // all of them buff_speed, even though four other names are registered.
            Press(KeyCode.B);
            Assert.Empty(player.playedSequences);
            for (int i = 0; i < 20; i++)
            {
                Press(KeyCode.LeftControl, KeyCode.B);
            }
            Core.filteredBuffs.Remove("buff_banned");
            Assert.True(player.playedSequences.Count >= 20);
            Assert.All(player.playedSequences, name => Assert.Equal("buff_speed", name));
        }

        [Fact]
        public void TheHostPlaysABuffWhenTheTimerReachesItsTargetAndAClientNever()
        {
            GameEventManager.GameEventSequences["buff_speed"] = new GameEventActionSequence { Name = "buff_speed" };
            // With the timer target that the setup leaves, 899 s plays nothing and one more second
            // plays buff_speed. The timer then resets to 0 and draws a new target between 0 and 15
            // minutes.
            Frames(1, 899f);
            Assert.Empty(player.playedSequences);
            Frames(1, 1f);
            Assert.Contains("buff_speed", player.playedSequences);
            Assert.Equal(0f, core.EffectTimer);
            Assert.InRange(core.EffectTimerTarget, 0f, 15f * 60f);

            // As a client, even a 2000 s frame leaves EffectTimer at 0, so the timer does not
            // advance at all.
            ConnectionManager.Instance.IsServer = false;
            Frames(1, 2000f);
            Assert.Equal(0f, core.EffectTimer);
        }

        /// <summary>
        /// The ConsoleKey that the patched Console.ReadKey returns to the updater's prompt.
        /// </summary>
        private static ConsoleKey key;

        /// <summary>
        /// Harmony prefix: it fills __result and returns false, so the real ReadKey is skipped and
        /// the prompt gets key without blocking on the console.
        /// </summary>
        private static bool ReadKey(ref ConsoleKeyInfo __result)
        {
            __result = new ConsoleKeyInfo((char)key, key, false, false, false);
            return false;
        }

        [Fact]
        public void HoldingInsertAsksAndOnlyYUnloadsTheUpdaterAndDownloadsIt()
        {
            // A temporary folder with Mods and Plugins becomes the working directory. Inside it, a
            // zip holds a new updater under modrepo-main, which is the archive the update unpacks.
            string folder = Directory.CreateTempSubdirectory().FullName;
            Directory.CreateDirectory(Path.Combine(folder, "Mods"));
            Directory.CreateDirectory(Path.Combine(folder, "Plugins"));
            string zip = Path.Combine(folder, "update.zip");
            using (ZipArchive archive = ZipFile.Open(zip, ZipArchiveMode.Create))
            using (var writer = new StreamWriter(archive.CreateEntry("modrepo-main/_7DaysToDie_Updater.dll").Open()))
            {
                writer.Write("new updater");
            }
            // updaterPath is reached by reflection on the MiniUpdater type and pointed at the
            // local zip as a file URI.
            FieldInfo updaterPath = AccessTools.Field(typeof(Core).Assembly.GetType("_7DaysToDie_ExtraMod.MiniUpdater"), "updaterPath");
            updaterPath.SetValue(null, new Uri(zip).AbsoluteUri);
            var harmony = new Harmony("tests.console");
            harmony.Patch(AccessTools.Method(typeof(Console), nameof(Console.ReadKey), Type.EmptyTypes), new HarmonyMethod(typeof(CoreTests), nameof(ReadKey)));
            string workingDirectory = Environment.CurrentDirectory;
            Environment.CurrentDirectory = folder;
            try
            {
                key = ConsoleKey.N;
                // Insert is held for five one-second frames, which reaches the prompt. Answering N
                // logs the cancel line and leaves the updater melon registered.
                Frames(5, 1f, KeyCode.Insert);
                Assert.Contains("Update cancled!", log.ToString());
                Assert.Contains(MelonMod.RegisteredMelons, m => m.Info.Name == "7DaysToDie-Updater");

                // A temp folder left over from an earlier run does not stop the update.
                Directory.CreateDirectory("Mods/_7DaysToDie_ExtraModTMP/modrepo-main");
                File.WriteAllText("Mods/_7DaysToDie_ExtraModTMP/modrepo-main/_7DaysToDie_Updater.dll", "old updater");
                key = ConsoleKey.Y;
                // A frame with no keys comes between the runs, so Insert is released before it is
                // held again.
                Frames(1);
                Frames(5, 1f, KeyCode.Insert);
                Assert.DoesNotContain(MelonMod.RegisteredMelons, m => m.Info.Name == "7DaysToDie-Updater");
                // The download runs on its own; it is done when the extracted folder is gone.
                WaitFor(() => File.Exists("Plugins/_7DaysToDie_Updater.dll") && Directory.GetFileSystemEntries("Mods").Length == 0);
                Assert.Equal("new updater", File.ReadAllText("Plugins/_7DaysToDie_Updater.dll"));
                Assert.Empty(Directory.GetFileSystemEntries("Mods"));

                // A failed download is logged, and nothing is unzipped.
                updaterPath.SetValue(null, new Uri(zip + ".missing").AbsoluteUri);
                // logged marks where this part's output begins, so the search below ignores
                // earlier errors.
                int logged = log.ToString().Length;
                Frames(1);
                Frames(5, 1f, KeyCode.Insert);
                string after = "";
                WaitFor(() =>
                {
                    // The handler logs on another thread, through the console's lock.
                    lock (Console.Out)
                    {
                        after = log.ToString().Substring(logged);
                    }
                    return after.Contains("[Error]");
                });
                Assert.Contains("Could not find file", after);
            }
            finally
            {
                Environment.CurrentDirectory = workingDirectory;
                harmony.UnpatchAll("tests.console");
            }

            static void WaitFor(Func<bool> done)
            {
                // Polls every 20 ms and gives up after 20 seconds without failing, so a timeout
                // shows up in the assertions that follow.
                DateTime deadline = DateTime.Now.AddSeconds(20);
                while (!done() && DateTime.Now < deadline)
                {
                    System.Threading.Thread.Sleep(20);
                }
            }
        }

        [Fact]
        public void AutoDebugPrintsTheTraceGatheredSinceTheLastFlushEveryQuarterSecond()
        {
            // Zeroing AutoTimer and the gathered trace makes both the timing and the printed text
            // depend only on this test's two items.
            core.AutoTimer = 0;
            DebuggerMode.DebugAutoLog = "";
            Utils.AutoDebug = true;
            DebuggerMode.DebugItem("first");
            DebuggerMode.DebugItem("second");
            // Two frames do not flush, but the third does. Flushing prints the items in order,
            // joined by newlines, and then empties DebugAutoLog.
            Frames(2);
            Assert.DoesNotContain("AUTO DEBUG", log.ToString());
            Frames(1);
            Assert.Contains("AUTO DEBUG :\nfirst\nsecond", log.ToString());
            Assert.Equal("", DebuggerMode.DebugAutoLog);
        }
    }
}
