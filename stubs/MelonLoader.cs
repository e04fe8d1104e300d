/*
 * Stand-in for the MelonLoader mod loader, which can't be had here: the members that the mod calls,
 * and the loader's part for a host. MelonAssembly.Load loads a mod as the loader does; MelonHost runs
 * the frames (each melon's OnUpdate, then the coroutines), scene loads and quitting.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using HarmonyLib;

using UnityEngine;

namespace MelonLoader
{
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class MelonInfoAttribute : Attribute
    {
        public readonly Type SystemType;
        public readonly string Name;

        public MelonInfoAttribute(Type type, string name, string version, string author, string downloadLink = null)
        {
            SystemType = type;
            Name = name;
        }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class MelonGameAttribute : Attribute
    {
        public MelonGameAttribute(string developer, string name)
        {
        }
    }

    public static class MelonLogger
    {
        /// <summary>A mod's logger: prints each line to the console under the mod's name.</summary>
        public class Instance
        {
            readonly string name;

            public Instance(string name)
            {
                this.name = name;
            }

            public void Msg(string txt) => Console.WriteLine($"[{name}] {txt}");

            public void Msg(ConsoleColor color, string txt)
            {
                Console.ForegroundColor = color;
                Msg(txt);
                Console.ResetColor();
            }

            public void Warning(string txt) => Msg(ConsoleColor.Yellow, "[Warning] " + txt);
            public void Error(string txt) => Msg(ConsoleColor.Red, "[Error] " + txt);
            public void Error(Exception ex) => Error(ex.ToString());
        }
    }

    public abstract class MelonMod
    {
        public static readonly List<MelonMod> RegisteredMelons = new List<MelonMod>();

        public MelonInfoAttribute Info { get; internal set; }
        public MelonLogger.Instance LoggerInstance { get; internal set; }

        public virtual void OnInitializeMelon() { }
        public virtual void OnLateInitializeMelon() { }
        public virtual void OnSceneWasLoaded(int buildIndex, string sceneName) { }
        public virtual void OnUpdate() { }
        public virtual void OnDeinitializeMelon() { }

        public void Unregister()
        {
            if (RegisteredMelons.Remove(this))
            {
                LoggerInstance.Msg("Unregistered.");
            }
        }
    }

    public class MelonAssembly
    {
        public static readonly List<MelonAssembly> LoadedAssemblies = new List<MelonAssembly>();
        readonly List<MelonMod> melons = new List<MelonMod>();

        public void UnregisterMelons()
        {
            foreach (MelonMod melon in melons)
            {
                melon.Unregister();
            }
        }

        /// <summary>
        /// The loader's part: creates the assembly's MelonInfo type, registers it, sets its logger,
        /// applies every Harmony patch of the assembly, then initializes it.
        /// </summary>
        public static MelonAssembly Load(Assembly assembly)
        {
            MelonInfoAttribute info = assembly.GetCustomAttribute<MelonInfoAttribute>();
            var melon = (MelonMod)Activator.CreateInstance(info.SystemType);
            melon.Info = info;
            melon.LoggerInstance = new MelonLogger.Instance(info.Name);
            var loaded = new MelonAssembly();
            loaded.melons.Add(melon);
            LoadedAssemblies.Add(loaded);
            MelonMod.RegisteredMelons.Add(melon);
            new Harmony(info.Name).PatchAll(assembly);
            melon.OnInitializeMelon();
            melon.OnLateInitializeMelon();
            return loaded;
        }
    }

    /// <summary>
    /// Runs coroutines in the host's frames: a yield of null waits a frame, a WaitForSeconds waits
    /// that long in frame time, and a yielded IEnumerator runs nested. A started coroutine first runs
    /// in the frame's coroutine step.
    /// </summary>
    public static class MelonCoroutines
    {
        class Routine
        {
            public IEnumerator root;
            public readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
            public float wait;
        }

        static readonly List<Routine> routines = new List<Routine>();

        public static object Start(IEnumerator routine)
        {
            var started = new Routine { root = routine };
            started.stack.Push(routine);
            routines.Add(started);
            return routine;
        }

        public static void Stop(IEnumerator routine) => routines.RemoveAll(r => r.root == routine);

        internal static void Step(float deltaTime)
        {
            foreach (Routine routine in routines.ToList())
            {
                try
                {
                    if (!Step(routine, deltaTime))
                    {
                        routines.Remove(routine);
                    }
                }
                catch (Exception e)
                {
                    routines.Remove(routine);
                    Console.WriteLine("Coroutine failed: " + e);
                }
            }
        }

        static bool Step(Routine routine, float deltaTime)
        {
            if ((routine.wait -= deltaTime) > 0)
            {
                return true;
            }
            while (routine.stack.Count > 0)
            {
                IEnumerator top = routine.stack.Peek();
                if (!top.MoveNext())
                {
                    routine.stack.Pop();
                    continue;
                }
                if (top.Current is IEnumerator nested)
                {
                    routine.stack.Push(nested);
                    continue;
                }
                routine.wait = top.Current is WaitForSeconds wait ? wait.seconds : 0;
                return true;
            }
            return false;
        }
    }

    /// <summary>The host's part: the game's frames, scene loads and quitting, passed on to each registered melon.</summary>
    public static class MelonHost
    {
        public static void Frame(float deltaTime, params KeyCode[] held)
        {
            Time.deltaTime = deltaTime;
            Input.SetKeys(held);
            ForEachMelon(melon => melon.OnUpdate());
            MelonCoroutines.Step(deltaTime);
        }

        public static void LoadScene(int buildIndex, string sceneName)
        {
            UnityEngine.Object.UnloadScene();
            ForEachMelon(melon => melon.OnSceneWasLoaded(buildIndex, sceneName));
        }

        public static void Quit() => ForEachMelon(melon => melon.OnDeinitializeMelon());

        /// <summary>As the loader does, an exception in one melon's callback is logged and does not stop the others.</summary>
        static void ForEachMelon(Action<MelonMod> callback)
        {
            foreach (MelonMod melon in MelonMod.RegisteredMelons.ToList())
            {
                try
                {
                    callback(melon);
                }
                catch (Exception e)
                {
                    melon.LoggerInstance.Error(e);
                }
            }
        }
    }
}
