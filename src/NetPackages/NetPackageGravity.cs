/*
 * Sets Unity's global Physics.gravity on the game that processes it. It carries only the vertical
 * component and needs a world but no entity.
 */
using UnityEngine;

namespace _7DaysToDie_ExtraMod.NetPackages
{
    public class NetPackageGravity : NetPackage
    {
        public NetPackageGravity Setup(float _gravity)
        {
            gravity = _gravity;
            return this;
        }

        public override void read(PooledBinaryReader _br)
        {
            gravity = _br.ReadSingle();
        }

        public override void write(PooledBinaryWriter _bw)
        {
            base.write(_bw);
            _bw.Write(gravity);
        }

        /// <summary>
        /// No entity id is involved, so the sender check used by the entity packages is not made.
        /// </summary>
        public override void ProcessPackage(World _world, GameManager _callbacks)
        {
            if (_world == null)
            {
                return;
            }

            // Only Y is kept, and X and Z become 0. For example, a value of -9.81 gives (0, -9.81,
            // 0), and a positive value points gravity upward.
            Physics.gravity = new Vector3(0, gravity, 0);
            Core.logger.Msg($"Setting gravity to {gravity}!");
        }

        public override int GetLength()
        {
            // A single float is 4 bytes.
            return 4;
        }

        protected float gravity;
    }
}
