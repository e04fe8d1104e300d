/*
 * Drives the mod from MelonLoader's lifecycle callbacks. On initialize it stores the singleton and
 * the logger, then uses reflection to register the custom net package types into the game's
 * known-package dictionary. It removes them again on deinitialize when the mod is enabled. Each
 * frame, OnUpdate polls hotkeys to create or toggle the editor and debug overlays, and fires
 * SpawnBuff either on a hotkey or, on the host, on a randomized timer. It also watches a held key
 * that leads to a console-confirmed updater, and flushes the collected auto-debug text every
 * quarter second. The static logger must be set in OnInitializeMelon before any helper that logs
 * through Core.logger runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

using _7DaysToDie_ExtraMod.EditorGUI;
using _7DaysToDie_ExtraMod.NetPackages;
using _7DaysToDie_ExtraMod.UI;

using HarmonyLib;

using MelonLoader;

using UnityEngine;

[assembly: MelonInfo(typeof(_7DaysToDie_ExtraMod.Core), "_7DaysToDie_ExtraMod", "1.0.0", "QuavelorTeam", "https://mods.example")]
[assembly: MelonGame("The Fun Pimps", "7 Days To Die")]


namespace _7DaysToDie_ExtraMod
{
    public class Core : MelonMod
    {
        public static Core instance;
        private static Sprite _uiSprite;
        /// <summary>
        /// Lazily scans every loaded Sprite and caches the first one named "UISprite". If none
        /// exists, the result stays null and the full scan repeats on every read.
        /// </summary>
        public static Sprite uiSprite
        {
            get
            {
                if (_uiSprite == null)
                {
                    Dbug.DDebug("Creating UI Sprite...");
                    Sprite[] sprites = Resources.FindObjectsOfTypeAll<Sprite>();
                    foreach (Sprite sp in sprites)
                    {
                        if (sp.name == "UISprite")
                        {
                            _uiSprite = sp;
                            logger.Msg("Chose UI Sprite!");
                            break;
                        }
                    }
                }
                return _uiSprite;
            }
        }

        public const string PP_Updater = "QUAVELOR_EXTRAMOD_UPDATER_DISABLED_AUTO_UPDATER";
        public static List<(string, string)> Replacers = new List<(string, string)>
        {
            ("Quavelor", "Ember")
            ,("user4821", "Teal")
            ,("TealFox", "Teal")
            ,("SunMane", "Sun")
            ,("sunmane", "sun")
            ,("VioletRook", "Violet")
            ,("MossyTail", "Moss")
        };

        /// <summary>
        /// Colour components are written as 0–255 values divided by 255, which puts each one in
        /// Unity's 0–1 range; for example, 147f/255 is about 0.576.
        /// </summary>
        public static List<(string, Color)> Colors = new List<(string, Color)>
        {
            ("ember", new Color(255f/255, 0, 0, 255f / 255))
            ,("violet", new Color(147f/255, 112f/255, 219f / 255, 255f / 255))
            ,("sun", new Color(255f/255, 255f/255, 0, 255f / 255))
            ,("moss", new Color(0, 255f/255, 0, 255f / 255))
            ,("teal", new Color(48f/255, 213f/255, 200f/255, 1f))
        };
        public static Dictionary<int, EntityModifier> entityCache = new Dictionary<int, EntityModifier>();
        public static Dictionary<int, bool> entityTrapdoor = new Dictionary<int, bool>();
        public static MelonLogger.Instance logger;
        public DebugMenu debugMenu;
        public EditorScript editorScript;

        public bool firstMainMenuLoad;

        /// <summary>
        /// Seconds added up toward the next timed buff. The first target is 15 × 60 = 900 s, and
        /// each later target is re-rolled in OnUpdate when the timer fires.
        /// </summary>
        public float EffectTimer;
        public float EffectTimerTarget = 15f * 60f;
        /// <summary>
        /// Seconds the Insert key has been held. It goes back to 0 on release, and is pushed far
        /// below zero once the prompt fires, so holding the key longer cannot fire it again.
        /// </summary>
        public float UpdaterTimer = 0; 

        public float AutoTimer;

        public static void CreateClasses()
        {
        }

        /// <summary>
        /// Bundles the direction with the reflected Add and Remove methods, so ApplyPackage can run
        /// a single list of types for both registration and removal.
        /// </summary>
        private struct PackageInfo
        {
            public bool adding;
            public MethodInfo addDic;
            public Dictionary<string, Type> packages;
            public MethodInfo remDic;
        }

        /// <summary>
        /// Registers T under its simple type name by invoking Dictionary.Add(string, Type). A
        /// duplicate name makes Add throw, and the exception arrives wrapped by MethodInfo.Invoke.
        /// </summary>
        public static void AddPackage<T>(MethodInfo method, object dictionary)
        {
            method.Invoke(dictionary, new object[2] { typeof(T).Name, typeof(T) });
        }

        /// <summary>
        /// Removes by simple type name. Dictionary.Remove returns false rather than throwing when
        /// the name is absent.
        /// </summary>
        public static void RemPackage<T>(MethodInfo method, object dictionary)
        {
            method.Invoke(dictionary, new object[1] { typeof(T).Name });
        }

        /// <summary>
        /// Resolves the Add and Remove methods once, then applies each package type in a fixed
        /// order. Because one try block covers the whole list, an exception stops the remaining
        /// types, while those already applied stay applied.
        /// </summary>
        public static void AddNetEvents(bool adding)
        {
            PackageInfo info;
            info.adding = adding;
            logger.Msg("Net Events PInvoke...");
            logger.Msg("Adding Net Events...");
            info.addDic = typeof(Dictionary<string, Type>).GetMethod("Add", new Type[2] { typeof(string), typeof(Type) });
            info.remDic = typeof(Dictionary<string, Type>).GetMethod("Remove", new Type[1] { typeof(string) });
            // The changes go straight into the game's shared NetPackageManager.knownPackageTypes
            // dictionary, not into a copy.
            info.packages = NetPackageManager.knownPackageTypes;
            try
            {
                ApplyPackage<NetPackageEntityScale>(ref info);
                ApplyPackage<NetPackageEntityColor>(ref info);
                ApplyPackage<NetPackageEntityTeleportQuavelor>(ref info);
                ApplyPackage<NetPackageEntityKill>(ref info);
                ApplyPackage<NetPackageGravity>(ref info);
                ApplyPackage<NetPackageCustom>(ref info);
                ApplyPackage<NetPackageModifyItemEffect>(ref info);
                ApplyPackage<NetPackageEntitySetModifier>(ref info);
                ApplyPackage<NetPackageEntitySetTrapdoor>(ref info);
            }
            catch (System.Exception e)
            {
                logger.Warning("Failed to " + (info.adding ? "add" : "remove") + " packages!");
                logger.Error(e);
            }
        }


        private static void ApplyPackage<T>(ref PackageInfo info)
        {
            if (info.adding)
            {
                AddPackage<T>(info.addDic, info.packages);
            } else {
                RemPackage<T>(info.remDic, info.packages);
            }
        }

        /// <summary>
        /// instance and logger are assigned first because the later steps, and static helpers such
        /// as Dbug, write through Core.logger.
        /// </summary>
        public override void OnInitializeMelon()
        {
            instance = this;
            logger = LoggerInstance;
            logger.Msg("Creating classes...");
            CreateClasses();
            AddNetEvents(true);
            logger.Msg("Finished loading!");
        }

        public override void OnLateInitializeMelon()
        {
            base.OnLateInitializeMelon();
            // Keeps the UnityExplorer window hidden at startup, then sets up post-processing once
            // all mods have initialized.
            UnityExplorer.Config.ConfigManager.Hide_On_Startup.Value = true;
            PostProcessingManager.CreatePostProcessing();
        }

        public override void OnSceneWasLoaded(int buildIndex, string sceneName)
        {
            base.OnSceneWasLoaded(buildIndex, sceneName);
            LoggerInstance.Msg($"Scene {sceneName}[{buildIndex}] was loaded!");
            // The flag makes this log, and the version label check, run only on the first load of
            // the scene named "SceneGame" in a session.
            if (sceneName == "SceneGame" && !firstMainMenuLoad)
            {
                firstMainMenuLoad = true;
                Dbug.Log("First Main Menu Load");
                MelonCoroutines.Start(LateMenuLoad());
            }
        }

        /// <summary>
        /// Waits 1.5 s so the menu has time to build, then looks up the version label by its full
        /// hierarchy path, logging an error if it is not found.
        /// </summary>
        private IEnumerator LateMenuLoad()
        {

            yield return new WaitForSeconds(1.5f);
            GameObject versionLabel = GameObject.Find("UIRoot/GUI(Menu)/NGUI Camera/AnchorCenterCenter/lblVersion");
            if (versionLabel == null)
            {
                LoggerInstance.Error($"lblVersion was not found!");
            }
        }

        public override void OnDeinitializeMelon()
        {
            // Package removal depends on Utils.ModEnabled at shutdown, so registrations are left
            // in place when it reads false.
            if (Utils.ModEnabled)
            {
                AddNetEvents(false);
            }
            if (debugMenu != null && debugMenu.canvas != null)
            {
                GameObject.Destroy(debugMenu.canvas.gameObject);
            }

            
        }

        public override void OnUpdate()
        {
            // Holding Z while pressing F2 handles the editor, and F2 alone handles the debug menu.
            // The else keeps one press from opening both.
            if (Input.GetKey(KeyCode.Z) && Input.GetKeyDown(KeyCode.F2))
            {
                // Create rebuilds a menu that was never made or whose canvas has been destroyed
                // (isValid false). Otherwise the press only shows or hides the existing one.
                if (editorScript == null || !editorScript.isValid)
                {
                    if (editorScript == null)
                    {
                        editorScript = new EditorScript();
                    }
                    editorScript.Create();
                }
                else
                {
                    editorScript.Toggle();
                }
                
            }
            else
            {
                if (Input.GetKeyDown(KeyCode.F2))
                {
                    if (debugMenu == null || !debugMenu.isValid)
                    {
                        if (debugMenu == null)
                        {
                            debugMenu = new DebugMenu();
                        }
                        debugMenu.Create();
                    }
                    else
                    {
                        debugMenu.Toggle();
                    }
                }
            }

            if (Input.GetKeyDown(KeyCode.B) && Input.GetKey(KeyCode.LeftControl))
            {
                SpawnBuff();
            }

            // Timed buffs run only on the host with the mod enabled. Clients never advance this
            // timer.
            if (Utils.ModEnabled && Utils.IsHost)
            {
                EffectTimer += Time.deltaTime;
                if (EffectTimer >= EffectTimerTarget)
                {
                    // Subtracting the target keeps any overshoot instead of dropping it. Range(0,
                    // 4) returns 0–3, so there is a 1-in-4 chance of a 5–15 minute wait and
                    // otherwise 0–5 minutes; for example, a roll of 2.5 gives 150 s.
                    EffectTimer -= EffectTimerTarget;
                    if (UnityEngine.Random.Range(0, 4) == 1)
                    {
                        EffectTimerTarget = 60f * UnityEngine.Random.Range(5f, 15f);
                    }
                    else
                    {
                        EffectTimerTarget = 60f * UnityEngine.Random.Range(0f, 5f);
                    }
                    Debug.Log("Creating buffs...");
                    SpawnBuff();
                }
            }

            // After Insert has been held for 5 s, Console.ReadKey blocks this update call until a
            // key is pressed in the console. Only Y goes on to MiniUpdater.
            if (Input.GetKey(KeyCode.Insert))
            {
                UpdaterTimer += Time.deltaTime;
                if (UpdaterTimer >= 5f)
                {
                    UpdaterTimer = -1e9f;
                    LoggerInstance.Msg("\n\n\n\n\n\n\n\n");
                    LoggerInstance.Msg("Updating updater, press y to confirm!");
                    var ConsoleResponse = Console.ReadKey();
                    if (ConsoleResponse.Key != ConsoleKey.Y)
                    {
                        LoggerInstance.Msg("Update cancled!");
                        return;
                    }
                    MiniUpdater.MiniUpdaterCall();
                }
            }
            else
            {
                UpdaterTimer = 0;
            }

            // AUTO DEBUG UPDATE CHECK
            if (Utils.AutoDebug)
            {
                AutoTimer += Time.deltaTime;
                // Flushes at most every 0.25 s. Subtracting the interval keeps the cadence steady
                // across uneven frame times.
                if (AutoTimer >= 0.25f)
                {
                    AutoTimer -= 0.25f;
                    // Clearing after printing makes each flush show only the messages added since
                    // the previous one.
                    if (!string.IsNullOrEmpty(DebuggerMode.DebugAutoLog))
                    {
                        Debug.Log("AUTO DEBUG :\n" + DebuggerMode.DebugAutoLog);
                        DebuggerMode.DebugAutoLog = "";
                    }
                }
            }
        }

        /// <summary>
        /// Names skipped when picking a random buff. Entries must be lowercase, because the event
        /// key is lowered before the lookup.
        /// </summary>
        public static List<string> filteredBuffs = new List<string> { "buff_bonusPP_complete".ToLower() };

        /// <summary>
        /// Picks a random index into GameEventSequences and walks the dictionary to that entry. It
        /// plays the entry on the local player only if the name starts with "buff", does not end
        /// with "_complete" and is not filtered; a rejected pick sets retry and rolls again. After
        /// an accepted pick, the loop repeats with 1-in-5 odds, so one call can grant several
        /// buffs. With an empty dictionary nothing plays.
        /// </summary>
        public void SpawnBuff()
        {
            bool retry;
            do
            {
                retry = false;
                Dictionary<string, GameEventActionSequence> gameEvents = GameEventManager.GameEventSequences;
                int rand = UnityEngine.Random.Range(0, gameEvents.Count);

                int cur = 0;
                foreach (var sequence in gameEvents)
                {
                    if (cur != rand)
                    {
                        cur++;
                        continue;
                    }

                    // MUST BE A "BUFF" EVENT
                    if (sequence.Key.ToLower().StartsWith("buff") == false) { retry = true; break; }


                    if (sequence.Key.ToLower().EndsWith("_complete")) { retry = true; break; }

                    if (filteredBuffs.Contains(sequence.Key.ToLower()) == true)
                    {
                        retry = true;
                        break;
                    }
                    


                    Debug.Log($"Playing sequence {rand}, {sequence.Key}");

                    // The local player is both the target and the invoker. FindObjectOfType
                    // returns null when the scene has no EntityPlayerLocal.
                    EntityPlayerLocal epl = GameObject.FindObjectOfType<EntityPlayerLocal>();
                    GameEventManager.Current.HandleAction(actionName: sequence.Value.Name, _player: epl, _invokingEntity: epl);

                    break;
                }
            }
            while (retry || UnityEngine.Random.Range(0, 5) == 1); // Chance To Get More Buffs
        }


        


        
    }
}
