/*
 * The example host: plays the mod loader's and the game's part, so that each job of the mod can be
 * run from a terminal. It loads the updater stand-in and the mod as the loader does, keeps a local
 * player in the world, then reads one command a line and runs frames of 0.1 s (see README.md).
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

using HarmonyLib;

using MelonLoader;

using UnityEngine;

[assembly: MelonInfo(typeof(UpdaterPlugin), "7DaysToDie-Updater", "1.0.0", "example")]

/// <summary>Stands in for the updater plug-in, which the loader loads from Plugins/ before the mods.</summary>
public class UpdaterPlugin : MelonMod
{
}

public static class Program
{
    /// <summary>
    /// Every frame the host runs advances the mod by this fixed 0.1 s.
    /// </summary>
    const float FrameTime = 0.1f;
    /// <summary>
    /// Scene names in the order first loaded. A name's index here is the build index passed to
    /// LoadScene.
    /// </summary>
    static readonly List<string> scenes = new List<string>();

    public static void Main()
    {
        // With the invariant culture, float.Parse and Convert.ChangeType read "2.5" with a dot and
        // floats print the same way on any machine.
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        Directory.CreateDirectory("Mods");
        Directory.CreateDirectory("Plugins");
        // The host's own assembly, whose MelonInfo names UpdaterPlugin, is loaded before the mod,
        // as the plug-in goes before mods.
        MelonAssembly.Load(typeof(Program).Assembly);
        Assembly mod = typeof(_7DaysToDie_ExtraMod.Core).Assembly;
        MelonAssembly.Load(mod);
        // This shows how many packages the mod registered right after loading. The quit command
        // prints the same list again.
        PrintPackages(mod);
        string url = Environment.GetEnvironmentVariable("UPDATER_URL");
        if (url != null)
        {
            // The field is static, so the target is null. When UPDATER_URL is unset, the mod's own
            // updaterPath stays.
            AccessTools.Field(mod.GetType("_7DaysToDie_ExtraMod.MiniUpdater"), "updaterPath").SetValue(null, url);
        }
        // A local player exists before any command, so GetPrimaryPlayerId finds it. World hands
        // out ids from 1 upward in spawn order.
        GameManager.Instance.World.SpawnEntityInWorld(EntityFactory.CreateEntity(typeof(EntityPlayerLocal), "Player", 100));

        string line;
        while ((line = Console.ReadLine()) != null)
        {
            // Empty entries are dropped, so "hold  2 W" with extra spaces still gives three words,
            // and a blank line gives none and is skipped below.
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            try
            {
                // Run returns false only for quit, which has already shut the mod down, so Main
                // ends at once.
                if (words.Length > 0 && !Run(words))
                {
                    return;
                }
            }
            catch (Exception e)
            {
                // A bad number, an unknown key name or a missing word throws. The message is
                // printed under the command name and the next line is read. words[0] exists here
                // because Run only runs when there is a word.
                Console.WriteLine($"{words[0]}: {e.Message}");
            }
        }
        // End of input counts as quit, so the mod is still shut down and the packages printed.
        Run(new[] { "quit" });
    }

    static bool Run(string[] words)
    {
        World world = GameManager.Instance.World;
        // The remaining words joined by single spaces, used for names that may contain spaces,
        // such as "scene Main Menu".
        string rest = string.Join(" ", words.Skip(1));
        switch (words[0])
        {
            case "press":
                // One frame with the keys down, then one with none, so the mod sees a press
                // followed by a release.
                MelonHost.Frame(FrameTime, Keys(words.Skip(1)));
                MelonHost.Frame(FrameTime);
                break;
            case "hold":
                // "hold 5 W LeftShift" keeps both keys down for 5 s of frames, then one frame
                // releases them.
                Frames(float.Parse(words[1]), Keys(words.Skip(2)));
                MelonHost.Frame(FrameTime);
                break;
            case "wait":
                Frames(float.Parse(words[1]));
                break;
            case "scene":
                // The first "scene Menu" gets index 0 and a later "scene World" gets 1. Loading
                // "Menu" again reuses 0.
                if (!scenes.Contains(rest))
                {
                    scenes.Add(rest);
                }
                MelonHost.LoadScene(scenes.IndexOf(rest), rest);
                break;
            case "spawn":
                // "spawn zombie Bob 200 sleeping" makes a sleeping zombie named Bob with 200
                // health. Any kind other than zombie or trader becomes a plain player.
                Type type = words[1] == "zombie" ? typeof(EntityZombie) : words[1] == "trader" ? typeof(EntityTrader) : typeof(EntityPlayer);
                EntityAlive entity = EntityFactory.CreateEntity(type, words[2], float.Parse(words[3]));
                entity.IsSleeping = words.Length > 4 && words[4] == "sleeping";
                world.SpawnEntityInWorld(entity);
                Console.WriteLine($"spawned {entity.EntityName} with id {entity.entityId}");
                break;
            case "damage":
                // The damage goes through SendPackage like a received package, so it is written,
                // read back and processed on this world.
                ConnectionManager.Instance.SendPackage(new NetPackageDamageEntity().Setup(int.Parse(words[1]), new DamageResponse { Strength = int.Parse(words[2]) }));
                break;
            case "wake":
                ((EntityAlive)world.GetEntity(int.Parse(words[1]))).ConditionalTriggerSleeperWakeUp();
                break;
            case "buffs":
                foreach (string name in words.Skip(1))
                {
                    // A name must be registered here before HandleAction can play it. Repeating a
                    // name replaces its entry.
                    GameEventManager.GameEventSequences[name] = new GameEventActionSequence { Name = name };
                }
                break;
            case "item":
                // An unknown name is created here, and the constructor registers it, so a later
                // item effect package can find it.
                ItemClass item = ItemClass.GetItemClass(rest) ?? new ItemClass(rest);
                Console.WriteLine($"item {item.Name}: {string.Join(", ", item.Effects.Select(e => $"{e.Key} = {e.Value}"))}");
                break;
            case "server":
                // Any word other than "on" makes this game a client.
                ConnectionManager.Instance.IsServer = words[1] == "on";
                break;
            case "receive":
                Receive(words);
                break;
            case "click":
                Console.WriteLine(Screen.Click(rest) ? $"clicked {rest}" : $"no button {rest}");
                break;
            case "screen":
                Console.Write(Screen.Dump());
                break;
            case "list":
                foreach (EntityAlive e in world.Entities.list)
                {
                    // Every entity here came from EntityFactory, so the cast to EntityAlive and
                    // the mesh lookup hold. Only players list played sequences.
                    Console.WriteLine($"{e.entityId} {e.entityType} {e.EntityName} health {e.Health} / {e.Stats.Health.Max} scale {e.transform.localScale.x}"
                        + $" speeds {e.moveSpeed}/{e.moveSpeedAggro}/{e.moveSpeedAggroMax} colour {e.emodel.meshTransform.GetComponent<SkinnedMeshRenderer>().sharedMaterial.color}"
                        + $" at {e.position} buffs [{string.Join(", ", (e as EntityPlayer)?.playedSequences ?? new List<string>())}]");
                }
                Console.WriteLine($"gravity {Physics.gravity}");
                break;
            case "quit":
                // Quit runs first, so the second package list shows what stays registered after
                // the mod shuts down.
                MelonHost.Quit();
                PrintPackages(typeof(_7DaysToDie_ExtraMod.Core).Assembly);
                return false;
            default:
                Console.WriteLine($"unknown command {words[0]}");
                break;
        }
        return true;
    }

    /// <summary>A peer sends the registered package, built with its Setup from the arguments; the last text takes the rest of the line.</summary>
    static void Receive(string[] words)
    {
        // An unknown package name throws KeyNotFoundException, which Main reports.
        Type type = NetPackageManager.knownPackageTypes[words[1]];
        MethodInfo setup = type.GetMethod("Setup");
        ParameterInfo[] parameters = setup.GetParameters();
        // Each word after the name fills one Setup parameter in order, and the last parameter
        // takes all remaining words. "receive NetPackageCustom hi there" passes "hi there".
        // "receive NetPackageEntityScale 3 2.5" passes 3 and 2.5f.
        object[] args = parameters.Select((p, i) => Convert.ChangeType(
            i == parameters.Length - 1 ? string.Join(" ", words.Skip(i + 2)) : words[i + 2], p.ParameterType)).ToArray();
        // The package is built on a fresh instance and sent, so it goes through the same write,
        // read and process path as any other package.
        ConnectionManager.Instance.SendPackage((NetPackage)setup.Invoke(Activator.CreateInstance(type), args));
    }

    static void PrintPackages(Assembly mod)
    {
        // The names are counted and joined from the same lazy query, so it is evaluated twice.
        IEnumerable<string> names = NetPackageManager.knownPackageTypes.Where(p => p.Value.Assembly == mod).Select(p => p.Key);
        Console.WriteLine($"the mod's packages registered: {names.Count()} {string.Join(", ", names)}");
    }

    /// <summary>
    /// Key names must match the KeyCode member names exactly, such as "F2" or "LeftShift", or
    /// Enum.Parse throws.
    /// </summary>
    static KeyCode[] Keys(IEnumerable<string> names) => names.Select(Enum.Parse<KeyCode>).ToArray();

    static void Frames(float seconds, params KeyCode[] held)
    {
        // Frame time adds up in floats, as the mod's timers do, so that "hold 5" reaches 5 s.
        for (float time = 0; time < seconds; time += FrameTime)
        {
            // The held keys stay down on every frame of the span. A span of 0 or less runs no
            // frame.
            MelonHost.Frame(FrameTime, held);
        }
    }
}
