/*
 * Moves an entity id and five floats (speed, aggro speed, maximum aggro speed, scale, health)
 * between games. EditorScript builds one for each non-player living entity from a preset computed
 * on that entity's maximum health and sends it through SendPackage. The receiver checks the world
 * and the entity, then stores the rebuilt modifier before applying it.
 */
namespace _7DaysToDie_ExtraMod.NetPackages
{
    /// <summary>
    /// Builds an EntityModifier on the receiving game, keeps it in Core.entityCache under the entity
    /// id (replacing an earlier one) and applies it.
    /// </summary>
    public class NetPackageEntitySetModifier : NetPackage
    {
        /// <summary>
        /// The parameter order is the order in which EditorScript passes the EntityModifier fields.
        /// Swapping two floats here would still compile and still send.
        /// </summary>
        public NetPackageEntitySetModifier Setup(int _entityId, float _speed, float _speedAggro, float _speedAggroMax, float _scale, float _health)
        {
            entityId = _entityId;
            speed = _speed;
            speedAggro = _speedAggro;
            speedAggroMax = _speedAggroMax;
            scale = _scale;
            health = _health;
            return this;
        }

        public override void read(PooledBinaryReader _br)
        {
            // The read order must match write field for field, since the stream holds five floats
            // in a row with no names. A mismatch would silently swap, for example, scale and
            // health.
            entityId = _br.ReadInt32();
            speed = _br.ReadSingle();
            speedAggro = _br.ReadSingle();
            speedAggroMax = _br.ReadSingle();
            scale = _br.ReadSingle();
            health = _br.ReadSingle();
        }

        public override void write(PooledBinaryWriter _bw)
        {
            base.write(_bw);
            // Fields go out as id, speed, speedAggro, speedAggroMax, scale, health, after the base
            // header.
            _bw.Write(entityId);
            _bw.Write(speed);
            _bw.Write(speedAggro);
            _bw.Write(speedAggroMax);
            _bw.Write(scale);
            _bw.Write(health);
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
            // An entity attached to the primary player keeps its values, and nothing is cached for
            // it.
            if (attachedMainEntity != null && _world.GetPrimaryPlayerId() == attachedMainEntity.entityId)
            {
                return;
            }

            // The constructor takes the floats in the same order as Setup.
            EntityModifier modifier = new EntityModifier(speed, speedAggro, speedAggroMax, scale, health);
            // The modifier goes into the cache before Apply runs, so a repeated package for the
            // same id replaces the earlier one rather than adding a second.
            Core.entityCache[entityId] = modifier;
            modifier.Apply(entityId);
            Core.logger.Msg($"Modifying entity {entityId}!");
        }

        public override int GetLength()
        {
            // 4 bytes of id plus 5 floats of 4 bytes each gives 24.
            return 24;
        }

        protected int entityId;
        protected float speed;
        protected float speedAggro;
        protected float speedAggroMax;
        protected float scale;
        protected float health;
    }
}
