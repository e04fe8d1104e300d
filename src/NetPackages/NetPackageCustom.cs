/*
 * Carries one text string between games, and the receiving game writes it to the mod's log. Setup
 * fills the package, write puts the base header first and then the text, and read takes the text
 * back in the same order.
 */
using System.Text;

namespace _7DaysToDie_ExtraMod.NetPackages
{
    /// <summary>
    /// Carries a text, which the receiving game logs.
    /// </summary>
    public class NetPackageCustom : NetPackage
    {
        public NetPackageCustom Setup(string _text)
        {
            // Setup returns the same instance, so a caller can build and send in one expression,
            // as in SendPackage(new NetPackageCustom().Setup(text)).
            text = _text;
            return this;
        }

        public override void read(PooledBinaryReader _br)
        {
            text = _br.ReadString();
        }

        public override void write(PooledBinaryWriter _bw)
        {
            base.write(_bw);
            _bw.Write(text);
        }

        public override void ProcessPackage(World _world, GameManager _callbacks)
        {
            // Without a world there is nothing to act on, so the text is not logged.
            if (_world == null)
            {
                return;
            }

            Core.logger.Msg(text);
        }

        public override int GetLength()
        {
            // The count is the UTF-8 byte size of the text alone, e.g. 5 for "hello".
            return Encoding.UTF8.GetByteCount(text);
        }

        protected string text;
    }
}
