/*
 * Sets an entity's trapdoor flag by id in Core.entityTrapdoor on the game that processes it.
 * Unlike the scale and modifier packages, it looks the entity up as a plain Entity, so any kind of
 * entity qualifies, living or not.
 */
namespace _7DaysToDie_ExtraMod.NetPackages
{
    /// <summary>
    /// Keeps an entity's trapdoor flag in Core.entityTrapdoor under its id.
    /// </summary>
    public class NetPackageEntitySetTrapdoor : NetPackage
    {
        public NetPackageEntitySetTrapdoor Setup(int _entityId, bool _trapdoor)
        {
            entityId = _entityId;
            trapdoor = _trapdoor;
            return this;
        }

        public override void read(PooledBinaryReader _br)
        {
            entityId = _br.ReadInt32();
            // The flag is read as one byte after the 4-byte id, in the order write used.
            trapdoor = _br.ReadBoolean();
        }

        public override void write(PooledBinaryWriter _bw)
        {
            base.write(_bw);
            _bw.Write(entityId);
            _bw.Write(trapdoor);
        }

        public override void ProcessPackage(World _world, GameManager _callbacks)
        {
            if (_world == null || !base.ValidEntityIdForSender(this.entityId, false))
            {
                return;
            }
            // Any entity is accepted here, not only a living one. The flag is only stored, never
            // applied to the entity itself.
            Entity entity = _world.GetEntity(this.entityId);
            if (entity == null)
            {
                return;
            }

            Entity attachedMainEntity = entity.AttachedMainEntity;
            // An entity whose attached main entity is the primary player keeps its stored flag.
            if (attachedMainEntity != null && _world.GetPrimaryPlayerId() == attachedMainEntity.entityId)
            {
                return;
            }

            // The indexer adds a new id or overwrites the earlier flag, so sending false after
            // true leaves false.
            Core.entityTrapdoor[entityId] = trapdoor;
            Core.logger.Msg($"Setting trapdoor of entity {entityId} to {trapdoor}!");
        }

        public override int GetLength()
        {
            // BinaryWriter writes a bool as one byte, so 4 for the id plus 1 gives 5.
            return 5;
        }

        protected int entityId;
        protected bool trapdoor;
    }
}
