/*
 * Wraps a single configuration byte as eight bits. The two lowest bits are exposed as named flags,
 * and Value packs the bits back into a byte.
 */
using Interfaces.Core.Uefi;
using System.Collections;

namespace Core.Uefi
{
    public class RstConfig : IRstConfig
    {
        private BitArray bitArray;

        public RstConfig()
        {
            // All eight bits start false, so Value is 0.
            bitArray = new BitArray(8);
        }

        public RstConfig(byte config)
        {
            // Bit 0 is the least significant bit of config. Config 3 sets both flags, and config 2
            // sets only ModeSwitch.
            bitArray = new BitArray(new byte[] { config });
        }

        public bool RemapEnable
        {
            get
            {
                return bitArray[0];
            }
            set
            {
                bitArray[0] = value;
            }
        }

        public bool ModeSwitch
        {
            get
            {
                return bitArray[1];
            }
            set
            {
                bitArray[1] = value;
            }
        }

        public byte Value
        {
            get
            {
                // CopyTo packs the bits back with bit 0 as the least significant bit. The six
                // unnamed bits round-trip unchanged from the constructor.
                var bytes = new byte[1];
                bitArray.CopyTo(bytes, 0);
                return bytes[0];
            }
        }
    }
}
