/*
 * Reads an 11-byte attribute record from a byte array at a given offset: health, initial
 * direction, position, then eight stat bytes. Size is fixed at 11, and the constructor throws if
 * the number of bytes it read disagrees. GetAttributesBaseAddress maps an address to the start of
 * the block that holds it and reports which of four blocks that is. DoMultipleOf10 rounds the
 * eight stats down to tens, and Dump prints the record in hex.
 */
using System;

namespace Speedball2
{
    public class Attributes
    {
        /// <summary>
        /// Keeps the start offset, because the constructor's offset parameter is advanced past each
        /// byte as it is read.
        /// </summary>
        public int _offset;
        public int _health;
        public int _initialDir;
        public int _pos;
        public int _agr;
        public int _att;
        public int _def;
        public int _spd;
        public int _thr;
        public int _pow;
        public int _sta;
        public int _int;

        public Attributes(byte[] bytes, int offset)
        {
            _offset = offset;
            _health = bytes.ReadByte(offset++);
            _initialDir = bytes.ReadByte(offset++);
            _pos = bytes.ReadByte(offset++);
            _agr = bytes.ReadByte(offset++);
            _att = bytes.ReadByte(offset++);
            _def = bytes.ReadByte(offset++);
            _spd = bytes.ReadByte(offset++);
            _thr = bytes.ReadByte(offset++);
            _pow = bytes.ReadByte(offset++);
            _sta = bytes.ReadByte(offset++);
            _int = bytes.ReadByte(offset++);
            // Checks that the reads and Size agree: eleven increments must equal 11, or the
            // constructor throws.
            if (offset - _offset != Size)
                throw new Exception();
        }

        /// <summary>
        /// Only the eight stats change, while _health, _initialDir and _pos keep their values.
        /// </summary>
        public void DoMultipleOf10()
        {
            DoMultipleOf10_Helper(ref _agr);
            DoMultipleOf10_Helper(ref _att);
            DoMultipleOf10_Helper(ref _def);
            DoMultipleOf10_Helper(ref _spd);
            DoMultipleOf10_Helper(ref _thr);
            DoMultipleOf10_Helper(ref _pow);
            DoMultipleOf10_Helper(ref _sta);
            DoMultipleOf10_Helper(ref _int);
        }

        void DoMultipleOf10_Helper(ref int attribute)
        {
            // Integer division truncates, so 87 becomes 80 and 9 becomes 0.
            attribute = attribute / 10 * 10;
        }

        public static int Size
        {
            get
            {
                // 0xA5 − 0x9A is 165 − 154, which is 11 bytes.
                return 0x00A5 - 0x009A;
            }
        }

        /// <summary>
        /// Ranges are half-open. For example, 0x40B0 falls in [0x40A6, 0x412A), so the method
        /// returns 0x40A6 with Team1. Each team block spans 132 bytes (twelve 11-byte records),
        /// Temp spans one record and Market spans 198 bytes (eighteen records). An address outside
        /// all four ranges throws.
        /// </summary>
        public static int GetAttributesBaseAddress(int personAttributesAddress, out AttributesTypeEnum personAttributesType)
        {
            if (personAttributesAddress >= 0x40A6 && personAttributesAddress < 0x412A)
            {
                personAttributesType = AttributesTypeEnum.Team1;
                return 0x40A6;
            }
            else if (personAttributesAddress >= 0x412A && personAttributesAddress < 0x41AE)
            {
                personAttributesType = AttributesTypeEnum.Team2;
                return 0x412A;
            }
            else if (personAttributesAddress >= 0x41AE && personAttributesAddress < 0x41B9)
            {
                personAttributesType = AttributesTypeEnum.Temp;
                return 0x41AE;
            }
            else if (personAttributesAddress >= 0x43D8 && personAttributesAddress < 0x449E)
            {
                personAttributesType = AttributesTypeEnum.Market;
                return 0x43D8;
            }
            else
                throw new Exception();
        }

        public void Dump()
        {
            // Health, direction and position print on one line, and the eight stats on the next.
            Console.Write("{0:X2} ", _health);
            Console.Write("{0:X2} ", _initialDir);
            Console.Write("{0:X2} ", _pos);
            Console.WriteLine();
            Console.Write("{0:X2} ", _agr);
            Console.Write("{0:X2} ", _att);
            Console.Write("{0:X2} ", _def);
            Console.Write("{0:X2} ", _spd);
            Console.Write("{0:X2} ", _thr);
            Console.Write("{0:X2} ", _pow);
            Console.Write("{0:X2} ", _sta);
            Console.Write("{0:X2} ", _int);
            Console.WriteLine();
        }
    }
}
