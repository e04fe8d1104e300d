/*
 * Kills a living entity, chosen by id, on the game that processes the package and logs the id.
 * ProcessPackage leaves a missing id, a non-living entity, or one whose attached main entity is
 * the local primary player unchanged.
 */
namespace _7DaysToDie_ExtraMod.NetPackages
{
    public class NetPackageEntityKill : NetPackage
    {
        public NetPackageEntityKill Setup(int _entityId)
        {
            entityId = _entityId;
            return this;
        }

        public override void read(PooledBinaryReader _br)
        {
            entityId = _br.ReadInt32();
        }

        public override void write(PooledBinaryWriter _bw)
        {
            base.write(_bw);
            _bw.Write(entityId);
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

            Entity attachedMainEntity = entity.AttachedMainEntity;
            // An entity whose attached main entity is the local primary player is left alive.
            if (attachedMainEntity != null && _world.GetPrimaryPlayerId() == attachedMainEntity.entityId)
            {
                return;
            }

            entity.Kill();
            Core.logger.Msg($"Killing entity {entityId}!");
        }

        public override int GetLength()
        {
            // One Int32 id, so 4 bytes.
            return 4;
        }

        protected int entityId;
    }
}
