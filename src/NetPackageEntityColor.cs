/*
 * A network package carries an entity id and an RGBA colour, and when processed it tints that
 * entity's skinned mesh material. Setup fills the fields on the sending side and write serialises
 * them after the base header. read restores them in the same order on the receiving side, and
 * ProcessPackage applies the colour.
 */
using HarmonyLib;

using UnityEngine;

namespace _7DaysToDie_ExtraMod
{
    public class NetPackageEntityColor : NetPackage
    {
        /// <summary>
        /// Returns this so creating and setting up the package can be chained.
        /// </summary>
        public NetPackageEntityColor Setup(int _entityId, float r, float g, float b, float a, bool _reliable)
        {
            entityId = _entityId;
            colorR = r;
            colorG = g;
            colorB = b;
            colorA = a;
            reliable = _reliable;
            return this;
        }

        public override bool ReliableDelivery
        {
            get
            {
                return reliable;
            }
        }

        /// <summary>
        /// The read order must mirror write: one int, then r, g, b and a as floats.
        /// </summary>
        public override void read(PooledBinaryReader _br)
        {
            entityId = _br.ReadInt32();
            colorR = _br.ReadSingle();
            colorG = _br.ReadSingle();
            colorB = _br.ReadSingle();
            colorA = _br.ReadSingle();

            Core.logger.Msg("Recieved color event!");
        }

        public override void write(PooledBinaryWriter _bw)
        {
            base.write(_bw);
            _bw.Write(entityId);
            _bw.Write(colorR);
            _bw.Write(colorG);
            _bw.Write(colorB);
            _bw.Write(colorA);
        }

        public override void ProcessPackage(World _world, GameManager _callbacks)
        {
            // The package is dropped when there is no world or the entity id is not valid for the
            // sender. It is also dropped when the entity's AttachedMainEntity is the local primary
            // player.
            if (_world == null || !base.ValidEntityIdForSender(this.entityId, false))
            {
                return;
            }
            Entity entity = _world.GetEntity(this.entityId);
            if (entity == null)
            {
                return;
            }

            Entity attachedMainEntity = entity.AttachedMainEntity;
            if (attachedMainEntity != null && _world.GetPrimaryPlayerId() == attachedMainEntity.entityId)
            {
                return;
            }

            Color color = new Color();
            color.r = colorR;
            color.g = colorG;
            color.b = colorB;
            color.a = colorA;
            // sharedMaterial is the material asset shared by renderers, so every renderer using it
            // takes this colour, not only this entity.
            entity.emodel.meshTransform.GetComponent<SkinnedMeshRenderer>().sharedMaterial.color = color;
            Core.logger.Msg("Coloring entity!");
        }

        public override int GetLength()
        {
            // 4 bytes for the int id plus 4 x 4 bytes for the floats gives 20.
            return 20;
        }

        protected int entityId;
        protected float colorR;
        protected float colorG;
        protected float colorB;
        protected float colorA;
        /// <summary>
        /// Defaults to true; Setup overrides it, and ReliableDelivery reports it.
        /// </summary>
        public bool reliable = true;
    }
}
