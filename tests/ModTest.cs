using System;
using System.IO;

using _7DaysToDie_ExtraMod;

using MelonLoader;

using UnityEngine;

using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: MelonInfo(typeof(Tests.UpdaterPlugin), "7DaysToDie-Updater", "1.0.0", "tests")]

namespace Tests
{
    /// <summary>Stands in for the updater plug-in, which the loader loads before the mods.</summary>
    public class UpdaterPlugin : MelonMod
    {
    }

    /// <summary>
    /// Loads the updater stand-in and then the mod once, as the loader does. Each test starts in a
    /// new scene and a new world holding the local player, with the mod's switches and timers at
    /// their start values and the console captured in log.
    /// </summary>
    public abstract class ModTest : IDisposable
    {
        protected static readonly Core core = Load();
        protected readonly StringWriter log = new StringWriter();
        private readonly TextWriter console = Console.Out;
        protected readonly EntityPlayer player;

        private static Core Load()
        {
            MelonAssembly.Load(typeof(ModTest).Assembly);
            MelonAssembly.Load(typeof(Core).Assembly);
            return Core.instance;
        }

        protected ModTest()
        {
            MelonHost.LoadScene(0, "TestScene");
            Console.SetOut(log);
            Utils.ModEnabled = true;
            Utils.IsDebug = false;
            Utils.AutoDebug = false;
            core.EffectTimer = 0;
            core.EffectTimerTarget = 15f * 60f;
            ConnectionManager.Instance.IsServer = true;
            GameEventManager.GameEventSequences.Clear();
            foreach (Entity entity in GameManager.Instance.World.Entities.list)
            {
                UnityEngine.Object.Destroy(entity.gameObject);
            }
            GameManager.Instance.World = new World();
            player = (EntityPlayer)Spawn(typeof(EntityPlayerLocal), "Player", 100);
        }

        public void Dispose() => Console.SetOut(console);

        protected static EntityAlive Spawn(Type type, string name, float health, bool sleeping = false)
        {
            EntityAlive entity = EntityFactory.CreateEntity(type, name, health);
            entity.IsSleeping = sleeping;
            GameManager.Instance.World.SpawnEntityInWorld(entity);
            return entity;
        }

        protected static void Send(NetPackage package) => ConnectionManager.Instance.SendPackage(package);

        protected static void Frames(int count, float deltaTime = 0.1f, params KeyCode[] held)
        {
            for (int i = 0; i < count; i++)
            {
                MelonHost.Frame(deltaTime, held);
            }
        }

        /// <summary>One frame with the keys down, then one with them up.</summary>
        protected static void Press(params KeyCode[] keys)
        {
            MelonHost.Frame(0.1f, keys);
            MelonHost.Frame(0.1f);
        }

        protected static Color Colour(Entity entity) => entity.emodel.meshTransform.GetComponent<SkinnedMeshRenderer>().sharedMaterial.color;
    }
}
