/*
 * Holds four direction flags in the low four bits of a BitVector32, so a direction can be built
 * from an int, tested bit by bit and read back as an int through Data. The constructors set up the
 * masks before any bit is written.
 */
using System.Collections.Specialized;

namespace Speedball2
{
    public class DirBits
    {
        private BitVector32 _flags;
        private int _bit0_Up;
        private int _bit1_Down;
        private int _bit2_Left;
        private int _bit3_Right;

        public DirBits()
        {
            // The chained CreateMask calls give masks 1, 2, 4 and 8, so each named bit sits at the
            // same position in Data as in the int passed to Init.
            _bit0_Up = BitVector32.CreateMask();
            _bit1_Down = BitVector32.CreateMask(_bit0_Up);
            _bit2_Left = BitVector32.CreateMask(_bit1_Down);
            _bit3_Right = BitVector32.CreateMask(_bit2_Left);
        }

        public DirBits(int flags) : this()
        {
            this.Init(flags);
        }

        public void Reset()
        {
            this.Init(0);
        }

        /// <summary>
        /// Copies only bits 0 to 3 of flags and drops the rest; for example 0x13 sets Up and Down
        /// and leaves Data at 3.
        /// </summary>
        private void Init(int flags)
        {
            this.Bit0_IsUp    = ((flags >> 0) & 0x01) == 0x01;
            this.Bit1_IsDown  = ((flags >> 1) & 0x01) == 0x01;
            this.Bit2_IsLeft  = ((flags >> 2) & 0x01) == 0x01;
            this.Bit3_IsRight = ((flags >> 3) & 0x01) == 0x01;
        }

        public bool Bit0_IsUp
        {
            get { return this._flags[_bit0_Up]; }
            set { this._flags[_bit0_Up] = value; }
        }

        public bool Bit1_IsDown
        {
            get { return this._flags[_bit1_Down]; }
            set { this._flags[_bit1_Down] = value; }
        }

        public bool Bit2_IsLeft
        {
            get { return this._flags[_bit2_Left]; }
            set { this._flags[_bit2_Left] = value; }
        }

        public bool Bit3_IsRight
        {
            get { return this._flags[_bit3_Right]; }
            set { this._flags[_bit3_Right] = value; }
        }

        /// <summary>
        /// True when at least one of the four bits is set, which is the same as Data being nonzero,
        /// since nothing else writes to _flags; HasNoDirection is its exact negation.
        /// </summary>
        public bool HasDirection
        {
            get
            {
                return this.Bit0_IsUp || this.Bit1_IsDown || this.Bit2_IsLeft || this.Bit3_IsRight;
            }
        }

        public bool HasNoDirection
        {
            get
            {
                return !this.Bit0_IsUp && !this.Bit1_IsDown && !this.Bit2_IsLeft && !this.Bit3_IsRight;
            }
        }

        public int Data
        {
            get
            {
                return this._flags.Data;
            }
        }
    }
}
