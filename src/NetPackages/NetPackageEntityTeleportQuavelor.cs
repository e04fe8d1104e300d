/*
 * Places an entity, chosen by id, at an absolute world position on the game that processes it. It
 * sends the id and three floats. The receiver skips a missing world, a missing entity, or one
 * attached to the local primary player before calling SetPosition.
 */
using UnityEngine;

namespace _7DaysToDie_ExtraMod.NetPackages
{
    /// <summary>
    /// Moves an entity to a position. The name keeps it apart from the game's own teleport package.
    /// </summary>
    public class NetPackageEntityTeleportQuavelor : NetPackage
    {
        /// <summary>
        /// The coordinates are absolute and are not added to the entity's current position, so
        /// Setup(3, 10, 0, -5) puts entity 3 at (10, 0, -5).
        /// </summary>
        public NetPackageEntityTeleportQuavelor Setup(int _entityId, float _x, float _y, float _z)
        {
            entityId = _entityId;
            x = _x;
            y = _y;
            z = _z;
            return this;
        }

        public override void read(PooledBinaryReader _br)
        {
            // The read order is id, x, y, z, exactly as write lays them out.
            entityId = _br.ReadInt32();
            x = _br.ReadSingle();
            y = _br.ReadSingle();
            z = _br.ReadSingle();
        }

        public override void write(PooledBinaryWriter _bw)
        {
            base.write(_bw);
            _bw.Write(entityId);
            _bw.Write(x);
            _bw.Write(y);
            _bw.Write(z);
        }

        public override void ProcessPackage(World _world, GameManager _callbacks)
        {
            if (_world == null || !base.ValidEntityIdForSender(this.entityId, false))
            {
                return;
            }
            // Any entity is looked up, not only a living one, since SetPosition is declared on
            // Entity.
            Entity entity = _world.GetEntity(this.entityId);
            if (entity == null)
            {
                return;
            }

            Entity attachedMainEntity = entity.AttachedMainEntity;
            // An entity whose attached main entity is the local primary player is not moved.
            if (attachedMainEntity != null && _world.GetPrimaryPlayerId() == attachedMainEntity.entityId)
            {
                return;
            }

            entity.SetPosition(new Vector3(x, y, z));
            Core.logger.Msg($"Teleporting entity {entityId}!");
        }

        public override int GetLength()
        {
            // One Int32 and three Singles is 4 + 3 × 4 = 16 bytes.
            return 16;
        }

        protected int entityId;
        protected float x;
        protected float y;
        protected float z;
    }
}
