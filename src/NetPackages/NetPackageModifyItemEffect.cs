/*
 * Sets one named effect value on an item class, chosen by name, on the game that processes it. The
 * package carries two strings and a float, and the receiver changes only an item class it already
 * knows.
 */
using System.Text;

namespace _7DaysToDie_ExtraMod.NetPackages
{
    public class NetPackageModifyItemEffect : NetPackage
    {
        public NetPackageModifyItemEffect Setup(string _itemName, string _effectName, float _value)
        {
            itemName = _itemName;
            effectName = _effectName;
            value = _value;
            return this;
        }

        public override void read(PooledBinaryReader _br)
        {
            // The read order is item name, effect name, value, the same order write produced after
            // the base header.
            itemName = _br.ReadString();
            effectName = _br.ReadString();
            value = _br.ReadSingle();
        }

        public override void write(PooledBinaryWriter _bw)
        {
            base.write(_bw);
            _bw.Write(itemName);
            _bw.Write(effectName);
            _bw.Write(value);
        }

        public override void ProcessPackage(World _world, GameManager _callbacks)
        {
            if (_world == null)
            {
                return;
            }
            // An item that this game does not know is skipped.
            ItemClass itemClass = ItemClass.GetItemClass(itemName);
            if (itemClass == null)
            {
                return;
            }

            // The indexer adds the effect if the item lacks it or replaces the old value, so the
            // last package for a name wins.
            itemClass.Effects[effectName] = value;
            Core.logger.Msg($"Setting {effectName} of {itemName} to {value}!");
        }

        public override int GetLength()
        {
            // The two strings count by their UTF-8 bytes plus 4 for the float, e.g. "gun" and
            // "damage" give 3 + 6 + 4 = 13.
            return Encoding.UTF8.GetByteCount(itemName) + Encoding.UTF8.GetByteCount(effectName) + 4;
        }

        protected string itemName;
        protected string effectName;
        protected float value;
    }
}
