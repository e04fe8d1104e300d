/*
 * Sets the uniform scale of a living entity, chosen by id, on the game that processes it. The
 * package carries the id and one float. ProcessPackage skips a missing world, a missing or
 * non-living entity, and an entity attached to the local primary player before it calls SetScale.
 */
namespace _7DaysToDie_ExtraMod.NetPackages
{
    public class NetPackageEntityScale : NetPackage
    {
        public NetPackageEntityScale Setup(int _entityId, float _scale)
        {
            entityId = _entityId;
            scale = _scale;
            return this;
        }

        public override void read(PooledBinaryReader _br)
        {
            // The read order mirrors write: id first, then scale.
            entityId = _br.ReadInt32();
            scale = _br.ReadSingle();
        }

        public override void write(PooledBinaryWriter _bw)
        {
            base.write(_bw);
            _bw.Write(entityId);
            _bw.Write(scale);
        }

        public override void ProcessPackage(World _world, GameManager _callbacks)
        {
            if (_world == null || !base.ValidEntityIdForSender(this.entityId, false))
            {
                return;
            }
            EntityAlive entity = _world.GetEntity(this.entityId) as EntityAlive;
            if (entity == null)
            {
                return;
            }

            // An entity whose attached main entity is the primary player keeps its scale.
            Entity attachedMainEntity = entity.AttachedMainEntity;
            if (attachedMainEntity != null && _world.GetPrimaryPlayerId() == attachedMainEntity.entityId)
            {
                return;
            }

            entity.SetScale(scale);
            Core.logger.Msg($"Scaling entity {entityId} to {scale}!");
        }

        public override int GetLength()
        {
            // Int32 id plus a Single scale is 4 + 4 = 8 bytes.
            return 8;
        }

        protected int entityId;
        protected float scale;
    }
}
