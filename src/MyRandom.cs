/*
 * A 32-bit pseudo-random generator works on 16-bit halves with explicit carries. Next splits both
 * state words into halves, runs two add-with-carry rounds with the halves swapped between them,
 * and repacks the results. NextByte and NextWord return the low 8 or 16 bits of the new _state1,
 * optionally ANDed with a mask. The default constructor uses a fixed seed, so every default
 * instance yields the same sequence.
 */
using System;

namespace Speedball2
{
    /// <summary>
    /// State is two 32-bit words kept in longs and masked after each step. _last mirrors _state1
    /// and is the value returned.
    /// </summary>
    public class MyRandom
    {
        public long _state1;
        public long _state2;
        public long _last;

        public MyRandom()
        {
            _state1 = 0x31415926;
            _state2 = 0x53589793;
            _last = _state1;
        }

        public MyRandom(long a, long b)
        {
            _state1 = a;
            _state2 = b;
            _last = _state1;
        }

        public long Next()
        {
            long d3a = (_state1 >> 16) & 0xFFFF;
            long d3b = _state1 & 0xFFFF;
            long d4a = (_state2 >> 16) & 0xFFFF;
            long d4b = _state2 & 0xFFFF;

            // The low half of state1 is doubled, and the bit shifted out becomes the carry into
            // the first addition.
            d3b <<= 1;
            bool carry = (d3b & 0xFFFF0000) != 0;
            d3b &= 0xFFFF;

            // d6 keeps the doubled low half, which becomes the new low half of state2.
            long d6 = d3b & 0xFFFF;

            if (!carry)
                d3b += d4b;
            else
                d3b += d4b + 1;

            carry = (d3b & 0xFFFF0000) != 0;
            d3b &= 0xFFFF;

            d4b = d6;

            // After the swaps, the second round adds the old high halves of both words plus the
            // first round's carry.
            ExtensionMethods.Swap(ref d3a, ref d3b);
            ExtensionMethods.Swap(ref d4a, ref d4b);

            d6 = d3b;

            if (!carry)
                d3b += d4b;
            else
                d3b += d4b + 1;

            carry = (d3b & 0xFFFF0000) != 0;
            d3b &= 0xFFFF;

            // d6 here holds the old high half of state1, which becomes state2's new high half.
            d4b = d6;

            ExtensionMethods.Swap(ref d3a, ref d3b);
            ExtensionMethods.Swap(ref d4a, ref d4b);

            // Mod 65536, state1 becomes high1 + high2 + c1 over 2·low1 + low2 + c0, and state2
            // becomes high1 over 2·low1. Here c0 is the shift carry and c1 is the first addition's
            // carry.
            _state1 = ((d3a & 0xFFFF) << 16 | (d3b & 0xFFFF)) & 0xFFFFFFFF;
            _state2 = ((d4a & 0xFFFF) << 16 | (d4b & 0xFFFF)) & 0xFFFFFFFF;

            _last = _state1;

            return _last;
        }

        public int NextByte()
        {
            return (int)(Next() & 0xFF);
        }

        public int NextByte(int mask)
        {
            return NextByte() & mask;
        }

        public int NextWord()
        {
            return (int)(Next() & 0xFFFF);
        }

        public int NextWord(int mask)
        {
            return NextWord() & mask;
        }

        public void Dump()
        {
            Console.WriteLine("{0:X8} {1:X8}", _state1, _state2);
        }
    }
}
