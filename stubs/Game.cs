/*
 * Stand-in for the game that loads the mod, which can't be had here; its types stand in the global
 * namespace, as the game declares them. Net packages and their delivery (a package sent is written,
 * read back by its registered name and processed on this game's world), the world and its entities,
 * damage, item classes and game events. No networking: this game is the only peer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;

using UnityEngine;

public abstract class NetPackage
{
    public abstract void read(PooledBinaryReader _reader);

    /// <summary>Puts the package's name first, so that the receiver knows which type to create.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void write(PooledBinaryWriter _writer)
    {
        _writer.Write(GetType().Name);
    }

    public abstract void ProcessPackage(World _world, GameManager _callbacks);

    public abstract int GetLength();

    public virtual bool ReliableDelivery => true;

    /// <summary>Every peer of the stand-in is this game, so any sender may act on any entity.</summary>
    protected bool ValidEntityIdForSender(int _entityId, bool _allowAttachedToEntity = false) => true;
}

public class PooledBinaryReader : BinaryReader
{
    public PooledBinaryReader(Stream stream) : base(stream) { }
}

public class PooledBinaryWriter : BinaryWriter
{
    public PooledBinaryWriter(Stream stream) : base(stream) { }
}

/// <summary>The game's frequent packages, which carry nothing here.</summary>
public class NoisyNetPackage : NetPackage
{
    public override void read(PooledBinaryReader _reader) { }
    public override void ProcessPackage(World _world, GameManager _callbacks) { }
    public override int GetLength() => 0;
}

public class NetPackageAddRemoveBuff : NoisyNetPackage { }
public class NetPackageEntityStatsBuff : NoisyNetPackage { }
public class NetPackageEntityLookAt : NoisyNetPackage { }
public class NetPackageWeather : NoisyNetPackage { }
public class NetPackageWorldTime : NoisyNetPackage { }
public class NetPackageEntityPosAndRot : NoisyNetPackage { }
public class NetPackageEntityRelPosAndRot : NoisyNetPackage { }
public class NetPackageConfigFile : NoisyNetPackage { }
public class NetPackageChunk : NoisyNetPackage { }

namespace Audio
{
    public class NetPackageAudio : NoisyNetPackage { }
}

public class NetPackageDamageEntity : NetPackage
{
    int entityId;
    DamageResponse dmResponse;

    public NetPackageDamageEntity Setup(int _targetEntityId, DamageResponse _dmResponse)
    {
        entityId = _targetEntityId;
        dmResponse = _dmResponse;
        return this;
    }

    public override void read(PooledBinaryReader _reader)
    {
        entityId = _reader.ReadInt32();
        dmResponse.Strength = _reader.ReadInt32();
    }

    public override void write(PooledBinaryWriter _writer)
    {
        base.write(_writer);
        _writer.Write(entityId);
        _writer.Write(dmResponse.Strength);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void ProcessPackage(World _world, GameManager _callbacks)
    {
        (_world.GetEntity(entityId) as EntityAlive)?.ProcessDamageResponse(dmResponse);
    }

    public override int GetLength() => 8;
}

public static class NetPackageManager
{
    /// <summary>The package types that can be received, under their names; the game's own are there from the start.</summary>
    public static Dictionary<string, Type> knownPackageTypes = typeof(NetPackage).Assembly.GetTypes()
        .Where(t => t.IsSubclassOf(typeof(NetPackage)) && !t.IsAbstract && t != typeof(NoisyNetPackage)).ToDictionary(t => t.Name);
}

public class ConnectionManager
{
    public static ConnectionManager Instance { get; } = new ConnectionManager();

    /// <summary>Whether this game hosts; false for a client.</summary>
    public bool IsServer = true;

    /// <summary>Writes the package and delivers it to the peers, this game among them.</summary>
    public void SendPackage(NetPackage _package)
    {
        var stream = new MemoryStream();
        _package.write(new PooledBinaryWriter(stream));
        stream.Position = 0;
        var reader = new PooledBinaryReader(stream);
        string name = reader.ReadString();
        if (!NetPackageManager.knownPackageTypes.TryGetValue(name, out Type type))
        {
            throw new InvalidDataException($"Unknown package {name}: it cannot be received.");
        }
        var received = (NetPackage)Activator.CreateInstance(type);
        received.read(reader);
        received.ProcessPackage(GameManager.Instance.World, GameManager.Instance);
    }
}

public class GameManager
{
    public static GameManager Instance { get; } = new GameManager();

    public World World = new World();

    GameManager()
    {
        new Sprite { name = "UISprite" }; // the game's UI sprite
    }
}

public class World
{
    public readonly EntityList Entities = new EntityList();
    int nextEntityId = 1;

    public Entity GetEntity(int _id) => Entities.list.FirstOrDefault(e => e.entityId == _id);

    public int GetPrimaryPlayerId() => Entities.list.OfType<EntityPlayerLocal>().FirstOrDefault()?.entityId ?? -1;

    /// <summary>Gives the entity the next id and adds it; its OnAddedToWorld runs, as in the game.</summary>
    public void SpawnEntityInWorld(Entity _entity)
    {
        _entity.entityId = nextEntityId++;
        Entities.list.Add(_entity);
        _entity.OnAddedToWorld();
    }
}

public class EntityList
{
    public readonly List<Entity> list = new List<Entity>();
}

public static class EntityFactory
{
    /// <summary>An entity of the given class on a GameObject of its name, with a mesh and a material of its own.</summary>
    public static EntityAlive CreateEntity(Type _class, string _name, float _health)
    {
        var body = new GameObject(_name);
        UnityEngine.Object.DontDestroyOnLoad(body); // the stand-in world lasts across scene loads
        var mesh = new GameObject("Mesh");
        mesh.AddComponent<SkinnedMeshRenderer>().sharedMaterial = new Material();
        mesh.transform.SetParent(body.transform);
        var entity = (EntityAlive)body.AddComponent(_class);
        entity.EntityName = _name;
        entity.emodel = new EModelBase { meshTransform = mesh.transform };
        entity.Stats.Health.Max = _health;
        entity.Stats.Health.Value = _health;
        return entity;
    }
}

public class EModelBase
{
    public Transform meshTransform;
}

public enum EntityType
{
    Unknown,
    Player,
    Zombie,
    Trader
}

public class Entity : MonoBehaviour
{
    public int entityId;
    public EntityType entityType;
    public Vector3 position;
    public EModelBase emodel;
    public Entity AttachedMainEntity { get; set; }

    public virtual void SetPosition(Vector3 _pos)
    {
        position = _pos;
    }

    public virtual void OnAddedToWorld() { }
}

public class Stat
{
    public float Value;
    public float Max;
}

public class EntityStats
{
    public Stat Health = new Stat();
}

public struct DamageResponse
{
    public int Strength;
}

public class EntityAlive : Entity
{
    public string EntityName;
    public EntityStats Stats = new EntityStats();
    public bool IsSleeping;
    public float moveSpeed = 1;
    public float moveSpeedAggro = 1;
    public float moveSpeedAggroMax = 1;

    public int Health
    {
        get => (int)Stats.Health.Value;
        set => Stats.Health.Value = value;
    }

    public virtual void SetScale(float _scale)
    {
        transform.localScale = Vector3.one * _scale;
    }

    public virtual void Kill()
    {
        Health = 0;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void OnAddedToWorld() { }

    /// <summary>A damage response lowers the health; the local response does the work.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void ProcessDamageResponse(DamageResponse _dmResponse)
    {
        ProcessDamageResponseLocal(_dmResponse);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void ProcessDamageResponseLocal(DamageResponse _dmResponse)
    {
        Health = Math.Max(0, Health - _dmResponse.Strength);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void ConditionalTriggerSleeperWakeUp()
    {
        IsSleeping = false;
    }
}

public class EntityZombie : EntityAlive
{
    public EntityZombie() { entityType = EntityType.Zombie; }
}

public class EntityTrader : EntityAlive
{
    public EntityTrader() { entityType = EntityType.Trader; }
}

public class EntityPlayer : EntityAlive
{
    /// <summary>The game event sequences played on this player, in order.</summary>
    public readonly List<string> playedSequences = new List<string>();

    public EntityPlayer() { entityType = EntityType.Player; }
}

public class EntityPlayerLocal : EntityPlayer
{
}

public class EntityClass
{
    public static Dictionary<int, EntityClass> list = new Dictionary<int, EntityClass>();
}

public class ItemClass
{
    static readonly Dictionary<string, ItemClass> byName = new Dictionary<string, ItemClass>();

    public readonly string Name;
    public readonly Dictionary<string, float> Effects = new Dictionary<string, float>();

    /// <summary>A new item class is known by its name from then on, as when the game loads its items.</summary>
    public ItemClass(string _name)
    {
        Name = _name;
        byName[_name] = this;
    }

    public static ItemClass GetItemClass(string _itemName) => byName.TryGetValue(_itemName, out ItemClass item) ? item : null;
}

public class GameEventActionSequence
{
    public string Name;
}

public class GameEventManager
{
    public static Dictionary<string, GameEventActionSequence> GameEventSequences = new Dictionary<string, GameEventActionSequence>();
    public static GameEventManager Current { get; } = new GameEventManager();

    /// <summary>Plays the named sequence on the player, who records it; false when there is no such sequence or player.</summary>
    public bool HandleAction(string actionName, EntityPlayer _player, Entity _invokingEntity)
    {
        if (_player == null || !GameEventSequences.ContainsKey(actionName))
        {
            return false;
        }
        _player.playedSequences.Add(actionName);
        return true;
    }
}
