namespace Speedball2
{
    /// <summary>
    /// Team record, 64 bytes: +0 the full name (a text record in 16 bytes), +16 the short name (a
    /// text record in 8 bytes, starting with its column and row), +24 five attribute groups of
    /// eight stats (agr, att, def, spd, thr, pow, sta, int), one group per position 0 to 4.
    /// </summary>
    public class Team
    {
        public const int GroupCount = 5;
        public const int StatCount = 8;

        public int _offset;
        private byte[] _bytes;
        public Text _textFullName;
        public Text _textShortName;
        public int[,] _groups = new int[GroupCount, StatCount];

        public Team(byte[] bytes, int offset)
        {
            _offset = offset;
            _bytes = bytes;
            _textFullName = new Text(bytes, offset);
            _textShortName = new Text(bytes, offset + 16);
            Init();
        }

        /// <summary>
        /// Puts the attribute groups back to the starting values of the record.
        /// </summary>
        public void Init()
        {
            for (int group = 0; group < GroupCount; group++)
                for (int stat = 0; stat < StatCount; stat++)
                    _groups[group, stat] = _bytes.ReadByte(_offset + 24 + group * StatCount + stat);
        }

        /// <summary>
        /// Writes the eight stats of each attribute record from the group of its position.
        /// Health, initial direction and position stay.
        /// </summary>
        public void sub_903E_CopyAttributesFromGroups(Attributes[] attributes)
        {
            foreach (Attributes a in attributes)
            {
                int pos = a._pos;
                a._agr = _groups[pos, 0];
                a._att = _groups[pos, 1];
                a._def = _groups[pos, 2];
                a._spd = _groups[pos, 3];
                a._thr = _groups[pos, 4];
                a._pow = _groups[pos, 5];
                a._sta = _groups[pos, 6];
                a._int = _groups[pos, 7];
            }
        }

        public static int Size { get { return 64; } }
    }
}
