using System;

namespace Speedball2
{
    /// <summary>
    /// One side's controls: the four direction flags of a DirBits and the button.
    /// </summary>
    public class Input : ICloneable
    {
        private DirBits _dirBits = new DirBits();
        private bool _bit7_IsButton;

        public bool Bit0_IsUp
        {
            get { return _dirBits.Bit0_IsUp; }
            set { _dirBits.Bit0_IsUp = value; }
        }

        public bool Bit1_IsDown
        {
            get { return _dirBits.Bit1_IsDown; }
            set { _dirBits.Bit1_IsDown = value; }
        }

        public bool Bit2_IsLeft
        {
            get { return _dirBits.Bit2_IsLeft; }
            set { _dirBits.Bit2_IsLeft = value; }
        }

        public bool Bit3_IsRight
        {
            get { return _dirBits.Bit3_IsRight; }
            set { _dirBits.Bit3_IsRight = value; }
        }

        public bool Bit7_IsButton
        {
            get { return _bit7_IsButton; }
            set { _bit7_IsButton = value; }
        }

        /// <summary>
        /// A copy of the direction part, so the caller cannot change this input through it.
        /// </summary>
        public DirBits DirBits
        {
            get { return new DirBits(_dirBits.Data); }
        }

        public void Reset()
        {
            _dirBits.Reset();
            _bit7_IsButton = false;
        }

        public object Clone()
        {
            Input input = new Input();
            input._dirBits = this.DirBits;
            input._bit7_IsButton = _bit7_IsButton;
            return input;
        }
    }
}
