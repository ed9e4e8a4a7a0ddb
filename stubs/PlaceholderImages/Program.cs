// Placeholder disk images: a stand-in for the user's own five disk images, which are never in the
// repository. It writes files of the sizes the engine reads, with all art blank (every bitplane
// byte zero) and, of our own making, only the records, opcode scripts, opcode lists, tables and
// texts that the engine reads, with values chosen so that it plays a whole match. Nothing here
// comes from the original disks: the names, numbers and scripts are ours.
//
// Usage: PlaceholderImages <folder>
// Writes each of Atari_Disk.bin, Atari_Intro.bin, Amiga_Disk.bin, Amiga_Match.bin and
// Amiga_Intro.bin that is missing from <folder>; files already there are left alone.

using System;
using System.Collections.Generic;
using System.IO;

namespace PlaceholderImages
{
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: PlaceholderImages <folder>");
                return 2;
            }
            Directory.CreateDirectory(args[0]);
            var images = new Dictionary<string, Func<byte[]>>
            {
                { "Atari_Disk.bin", AtariDisk.Build },
                { "Atari_Intro.bin", () => new byte[32316] },
                { "Amiga_Disk.bin", () => new byte[857536] },
                { "Amiga_Match.bin", AmigaImages.BuildMatch },
                { "Amiga_Intro.bin", AmigaImages.BuildIntro },
            };
            foreach (var image in images)
            {
                string path = Path.Combine(args[0], image.Key);
                if (File.Exists(path))
                    continue;
                File.WriteAllBytes(path, image.Value());
                Console.WriteLine("placeholder image written: " + path);
            }
            return 0;
        }
    }

    /// <summary>
    /// A disk image addressed the way the engine addresses the Atari one: RAM addresses, with
    /// disk offset = RAM + 315904. All values are big-endian.
    /// </summary>
    class Ram
    {
        public const int ToDisk = 316928 - 1024;
        public readonly byte[] Bytes;
        private int _nextScript;

        public Ram(int size, int scriptArea)
        {
            Bytes = new byte[size];
            _nextScript = scriptArea;
        }

        public void Byte(int ram, int value) { Bytes[ram + ToDisk] = (byte)value; }
        public void Word(int ram, int value) { Byte(ram, value >> 8); Byte(ram + 1, value); }
        public void Long(int ram, int value) { Word(ram, value >> 16); Word(ram + 2, value); }

        public void Words(int ram, params int[] words)
        {
            for (int i = 0; i < words.Length; i++)
                Word(ram + i * 2, words[i]);
        }

        public void ByteList(int ram, params int[] bytes)
        {
            for (int i = 0; i < bytes.Length; i++)
                Byte(ram + i, bytes[i]);
        }

        /// <summary>
        /// Places an opcode script in the free script area and returns its address.
        /// </summary>
        public int Script(params int[] words)
        {
            int address = _nextScript;
            Words(address, words);
            _nextScript += words.Length * 2;
            return address;
        }

        /// <summary>
        /// Zero-terminated plain string, as Person names are read.
        /// </summary>
        public void String(int ram, string s)
        {
            for (int i = 0; i < s.Length; i++)
                Byte(ram + i, s[i]);
            Byte(ram + s.Length, 0);
        }

        /// <summary>
        /// A text record in the match font's encoding, ended by 0xFF. Each part is a column and
        /// row pair followed by its characters: letters are their own codes, a space is 0x20 and
        /// the digit d is 0x5B + d. Returns the record's length without the terminator.
        /// </summary>
        public int Text(int ram, params object[] parts)
        {
            var bytes = new List<int>();
            for (int i = 0; i < parts.Length; i += 3)
            {
                bytes.Add((int)parts[i]);
                bytes.Add((int)parts[i + 1]);
                foreach (char c in (string)parts[i + 2])
                    bytes.Add(c >= '0' && c <= '9' ? 0x5B + c - '0' : c);
            }
            bytes.Add(0xFF);
            ByteList(ram, bytes.ToArray());
            return bytes.Count - 1;
        }
    }

    static class AtariDisk
    {
        // Graphics banks the Entity.Draw accepts, and the player think states Player.Think runs.
        const int GfxEntities = 103402, GfxPlayers = 114922;
        const int ThinkIdle = 62276, ThinkCoins = 64572, ThinkToken = 64668, ThinkEquipment = 64914;
        const int Loop = 0xFFFF, Hold = 0xFFFE, BackToThink = 0xFFFD, Hide = 0xFFFC, EndAction = 0xFFFB;

        // Player sprites (all below 117, the end of the held-ball table): standing 0..7 by
        // direction, running 8..71, tackle 72..87, jump and fall 88..109, throw and catch
        // 110..114, lying 115, carried 116; medics 120..129.
        static int[] Range(int first, int count)
        {
            int[] r = new int[count];
            for (int i = 0; i < count; i++)
                r[i] = first + i;
            return r;
        }

        static int[] Then(int[] words, params int[] more)
        {
            int[] r = new int[words.Length + more.Length];
            words.CopyTo(r, 0);
            more.CopyTo(r, words.Length);
            return r;
        }

        static int[] Repeat(int value, int count)
        {
            int[] r = new int[count];
            for (int i = 0; i < count; i++)
                r[i] = value;
            return r;
        }

        public static byte[] Build()
        {
            Ram ram = new Ram(764416, 0x1800);
            Palettes(ram);
            Tables(ram);
            Scripts(ram);
            Texts(ram);
            Entities(ram);
            Players(ram);
            People(ram);
            Teams(ram);
            return ram.Bytes;
        }

        static void Palettes(Ram ram)
        {
            // 0x0RGB words, 3 bits a channel. Entry 0 is the pitch, 13 the blue team, 15 the red.
            int[] match = { 0x030, 0x000, 0x777, 0x555, 0x333, 0x222, 0x420, 0x640, 0x750, 0x770, 0x070, 0x050, 0x007, 0x027, 0x500, 0x700 };
            int[] manager = { 0x000, 0x111, 0x222, 0x333, 0x444, 0x555, 0x666, 0x777, 0x001, 0x002, 0x003, 0x004, 0x005, 0x006, 0x007, 0x117 };
            int[] menu = { 0x001, 0x112, 0x223, 0x334, 0x445, 0x556, 0x667, 0x777, 0x100, 0x200, 0x300, 0x400, 0x500, 0x600, 0x700, 0x711 };
            ram.Words(0x44E, match);
            ram.Words(0x46E, manager);
            ram.Words(0x48E, menu);
            // doors.pc1, below the RAM area: a PC1 header (compressed low resolution) and its
            // palette; the picture data stay blank.
            int doors = 36412;
            ram.Bytes[doors] = 0x80;
            for (int i = 0; i < 16; i++)
            {
                ram.Bytes[doors + 2 + i * 2] = (byte)(menu[i] >> 8);
                ram.Bytes[doors + 3 + i * 2] = (byte)menu[i];
            }
        }

        static void Tables(Ram ram)
        {
            // Direction from the dir bits Up 1, Down 2, Left 4, Right 8; -1 for none or a clash.
            int[] dirs = Repeat(-1, 16);
            dirs[1] = 0; dirs[9] = 1; dirs[8] = 2; dirs[10] = 3; dirs[2] = 4; dirs[6] = 5; dirs[4] = 6; dirs[5] = 7;
            ram.ByteList(1212, dirs);
            // Indexed by (stat - 100) / 10: think delay and look-ahead by int, speed bonus by spd.
            ram.ByteList(0x532, 12, 11, 10, 9, 8, 8, 7, 7, 6, 6, 5, 5, 4, 4, 3, 3);
            ram.ByteList(0x542, 0, 0, 1, 1, 1, 1, 2, 2, 2, 2, 3, 3, 3, 3, 4, 4);
            ram.ByteList(0x562, 4, 4, 5, 5, 6, 6, 7, 7, 8, 8, 9, 9, 10, 10, 11, 12);
            // Defence lost by the tackled player, by facing difference: most from behind.
            ram.ByteList(0x582, 40, 30, 20, 10, 0, 10, 20, 30);
            // Position names by player index, 10 glyphs each.
            string[] names = { "KEEPER", "LEFT BACK", "RIGHT BACK", "LEFT MID", "CENTRE MID", "RIGHT MID", "LEFT WING", "RIGHT WING", "CENTRE" };
            for (int i = 0; i < names.Length; i++)
            {
                string s = names[i].PadRight(10);
                for (int j = 0; j < 10; j++)
                    ram.Byte(0xFA2 + i * 10 + j, s[j]);
            }
            // Status LEDs: x and sprite of the three LEDs of each side.
            ram.Words(0x2A8A, 104, 0x2B, 120, 0x2C, 136, 0x2D, 184, 0x2E, 200, 0x2F, 216, 0x30);
            // Held-ball offset and sprite origin for every player sprite.
            for (int sprite = 0; sprite < 117; sprite++)
                ram.ByteList(0x2AA2 + sprite * 2, 8, 8);
            for (int sprite = 0; sprite < 120; sprite++)
                ram.ByteList(0x2B8C + sprite * 2, 0, 0);
            MultiplierPaths(ram);
            // Attack targets by 32-pixel cell of the canonical quarter, 9 columns by 6 rows.
            for (int row = 0; row < 6; row++)
                for (int col = 0; col < 9; col++)
                {
                    ram.Words(0x2E0C + col * 4 + row * 36, 200 + col * 8, 112 + row * 40);
                    ram.Words(0x2EE4 + col * 4 + row * 36, 256 + col * 4, 96 + row * 32);
                }
            // Equipment sprite 80 + n boosts attribute code 72 + n (agr .. int).
            ram.ByteList(0x2FC5, Range(72, 8));
            // Mirrors of a direction on the X and Y axes.
            ram.ByteList(0x6086, 0, 7, 6, 5, 4, 3, 2, 1);
            ram.ByteList(0x608E, 4, 3, 2, 1, 0, 7, 6, 5);
            // Velocities: row v, direction d. Row 2 moves the medics by exactly 2 on each axis,
            // rows up to 7 stay below 8 so that runners snap onto their targets, and row 8 is
            // the ball's.
            int[] straight = { 0, 1, 2, 3, 4, 5, 6, 7, 10 };
            int[] diagonal = { 0, 1, 2, 2, 3, 4, 4, 5, 7 };
            int[] dx = { 0, 1, 1, 1, 0, -1, -1, -1 };
            int[] dy = { -1, -1, 0, 1, 1, 1, 0, -1 };
            for (int v = 0; v < 9; v++)
                for (int d = 0; d < 8; d++)
                {
                    int step = d % 2 == 0 ? straight[v] : diagonal[v];
                    ram.Words(0x6096 + v * 32 + d * 4, dx[d] * step, dy[d] * step);
                }
            // Keeper deflection by the keeper's facing: away from its own goal.
            ram.ByteList(0xD714, 0, 1, 1, 1, 0, 7, 7, 7);
            ram.ByteList(0xD714 + 8, 4, 3, 3, 3, 4, 5, 5, 5);
        }

        /// <summary>
        /// Four ramp rides of 24 steps, as offsets from the ramp's origin, ending outside the
        /// ramp's mouth so the ball does not ride again at once.
        /// </summary>
        static void MultiplierPaths(Ram ram)
        {
            int[] addresses = { 0x2C7C, 0x2CE0, 0x2D44, 0x2DA8 };
            bool[] right = { false, false, true, true };
            bool[] down = { false, true, true, false };
            for (int p = 0; p < 4; p++)
            {
                for (int k = 0; k < 24; k++)
                {
                    int x = 40 + (int)Math.Round(16 * Math.Sin(Math.PI * k / 23));
                    int y = down[p] ? 4 + 4 * k : 60 - 4 * k;
                    ram.ByteList(addresses[p] + k * 2, right[p] ? -x : x, y);
                }
                ram.ByteList(addresses[p] + 48, 0, 0);
            }
        }

        static void OpcodeList(Ram ram, int list, Func<int, int> scriptForDir)
        {
            for (int d = 0; d < 8; d++)
                ram.Long(list + d * 4, scriptForDir(d));
        }

        static void Scripts(Ram ram)
        {
            // Player opcode lists, one script per direction.
            int tackle = ram.Script(Then(Range(72, 16), BackToThink));
            int shove = ram.Script(Then(Range(72, 16), BackToThink));
            int throwBall = ram.Script(110, 111, 112, 113, 114, 114, BackToThink);
            int jump = ram.Script(Then(Range(88, 22), BackToThink));
            int knockedDown = ram.Script(Then(Range(88, 19), EndAction));
            int catchBall = ram.Script(110, 111, 112, 113, BackToThink);
            int dive = ram.Script(Then(Range(72, 16), BackToThink));
            int celebrateTeam = ram.Script(Then(Range(0, 8), Then(Range(0, 8), BackToThink)));
            int celebrateScorer = ram.Script(Then(Range(8, 8), Then(Range(8, 8), Then(Range(8, 8), BackToThink))));
            int[] stand = new int[8], run = new int[8], medicWalk = new int[8];
            for (int d = 0; d < 8; d++)
            {
                stand[d] = ram.Script(d, Hold);
                run[d] = ram.Script(Then(Range(8 + d * 8, 8), Loop));
                // One frame a direction: the medics change scripts without a rewind
                // (Match.AnimMedic_Step1/2), so their index must stay 0.
                medicWalk[d] = ram.Script(120 + d / 2, Loop);
            }
            OpcodeList(ram, 24102, d => stand[d]);
            OpcodeList(ram, 24134, d => tackle);
            OpcodeList(ram, 24166, d => shove);
            OpcodeList(ram, 24198, d => run[d]);
            OpcodeList(ram, 24230, d => throwBall);
            OpcodeList(ram, 24262, d => jump);
            OpcodeList(ram, 24294, d => knockedDown);
            OpcodeList(ram, 24326, d => catchBall);
            OpcodeList(ram, 24358, d => catchBall);
            OpcodeList(ram, 24390, d => catchBall);
            OpcodeList(ram, 24422, d => stand[d]);
            OpcodeList(ram, 24454, d => run[d]);
            OpcodeList(ram, 24486, d => stand[d]);
            OpcodeList(ram, 24518, d => run[d]);
            OpcodeList(ram, 24550, d => dive);
            OpcodeList(ram, 24582, d => dive);
            OpcodeList(ram, 24614, d => celebrateTeam);
            OpcodeList(ram, 24646, d => celebrateScorer);
            OpcodeList(ram, 24678, d => medicWalk[d]);

            // Scripts the engine names by address.
            ram.Words(23410, 115, Hold);                                  // lying
            ram.Words(23414, 116, Hold);                                  // carried off
            ram.Words(23974, 124, Hold);                                  // medics about to lift
            ram.Words(23978, 125, Hold);
            ram.Words(23982, 126, 127, Loop);                             // medics carrying
            ram.Words(23990, 128, 129, Loop);
            ram.Words(21702, 3, 4, 5, 6, 7, 8, 9, 10, 10, 9, 8, 7, 6, 5, 4, 3, 2, 1, 0, Hold);  // lob
            ram.Words(21800, 1, 2, 1, 2, 1, 2, 1, 2, 1, 2, 1, 2, 0, Hold);                    // thrown
            ram.Words(21836, Then(Repeat(3, 18), Then(Repeat(1, 11), Hold)));               // with a jumper
            ram.Words(21896, Then(Repeat(0, 26), Hold));                                     // held
            ram.Words(21950, 1, 2, Loop);                                                    // multiplier ride
            ram.Words(22046, 3, 4, 5, 6, 7, 8, 9, 10, 10, 10, 10, 10, 9, 8, 7, 6, 5, 4, 3, 2, 1, 0, Hold); // launch
        }

        static void Texts(Ram ram)
        {
            ram.Text(3768, 4, 3, "REPLAY");
            // Half time: the scores go to bytes 14..16 and 21..23 (Match.HandleTime).
            ram.Text(3779, 3, 3, "HALF TIME", 10, 6, " 000", 9, 12, "  000");
            // Match over: the scores go to bytes 23..25 and 30..32.
            ram.Text(3804, 3, 3, "MATCH OVER", 3, 7, "SCORE", 2, 11, "  000    000");
            ram.Text(3838, 3, 6, "GAME OVER");
            ram.Text(3851, 4, 10, "SCORES");
            ram.Text(3862, 4, 10, "SCORES");
            // Injured: bytes 2..11 take the player's position name.
            ram.Text(3873, 2, 8, "          ", 3, 12, "INJURED");
            ram.Text(3896, 4, 8, "OWN GOAL");
            ram.Text(3908, 5, 8, "GOAL");
            ram.Text(3919, 7, 9, "VS");
            ram.Text(25014, 2, 6, "PLAYER ONE");
            ram.Text(25268, 2, 6, "ONE");
        }

        /// <summary>
        /// Writes a 40-byte entity record.
        /// </summary>
        static void Entity(Ram ram, int address, int gfx, int think, int opcodes, int size, int x, int y, int dir, int sprite, int flags)
        {
            ram.Long(address, gfx);
            ram.Long(address + 4, 0);
            ram.Long(address + 8, think);
            ram.Long(address + 12, opcodes);
            ram.Words(address + 16, size, size, x, y, 0, 0, 0);
            ram.ByteList(address + 30, dir, 0);
            ram.Word(address + 32, sprite);
            ram.ByteList(address + 34, flags, 0);
            ram.Words(address + 36, 0, 0);
        }

        const int Busy = 0x01, Team1 = 0x08, Invisible = 0x80;

        static void Entities(Ram ram)
        {
            Entity(ram, 18450, GfxEntities, 0, 21896, 16, 320, 576, 0, 0, Invisible);                    // ball
            int deck = ram.Script(72, 72, 73, 73, 74, 74, 75, 75, 76, 76, 77, 77, 76, 76, 75, 75, 74, 74, 73, 73, 72, Hold);
            Entity(ram, 18490, GfxEntities, 0, deck, 32, 320, 576, 0, 72, 0);                           // deck
            int launcher = ram.Script(78, 79, 78, 79, Hide);
            Entity(ram, 18530, GfxEntities, 0, launcher, 16, 320, 560, 0, 78, Invisible);             // high launcher
            int coins = ram.Script(68, 69, 70, 71, Loop);
            for (int i = 0; i < 4; i++)
                Entity(ram, 18570 + i * 40, GfxEntities, ThinkCoins, coins, 16, 320, 576, 0, 68, Invisible);
            for (int i = 0; i < 2; i++)
                Entity(ram, 18730 + i * 40, GfxEntities, ThinkToken, 0, 16, 320, 576, 0, 55, Invisible);
            Entity(ram, 18810, GfxEntities, ThinkEquipment, 0, 16, 320, 576, 0, 80, Invisible);       // equipment
            Entity(ram, 18850, GfxEntities, 0, 0, 16, 296, 0, 0, 34, 0);                              // goal indicators
            Entity(ram, 18890, GfxEntities, 0, 0, 16, 344, 0, 0, 34, 0);
            Entity(ram, 18930, GfxEntities, 0, 0, 16, 0, 0, 0, 0x21, 0);                              // player indicators
            Entity(ram, 18970, GfxEntities, 0, 0, 16, 0, 0, 0, 0x1B, 0);
            Entity(ram, 19010, GfxEntities, 0, 0, 16, 0, 0, 0, 0x2B, 0);                              // status LED
            int[,] leds = { { 24, 544 }, { 616, 608 }, { 24, 672 }, { 616, 480 } };
            for (int i = 0; i < 4; i++)
                Entity(ram, 19050 + i * 40, GfxEntities, 0, 0, 16, leds[i, 0], leds[i, 1], 0, 35, Invisible);
            int dome = ram.Script(137, 138, 137, 136, Hold);
            Entity(ram, 19210, GfxPlayers, 0, dome, 16, 320, 352, 0, 136, 0);                         // bounce domes
            Entity(ram, 19252, GfxPlayers, 0, dome, 16, 320, 800, 0, 136, 0);
            Entity(ram, 19294, GfxPlayers, 0, 0, 32, 32, 832, 0, 135, Invisible);                     // electrobounces
            Entity(ram, 19336, GfxPlayers, 0, 0, 32, 608, 320, 0, 136, Invisible);
            int medicWalk = (int)ReadLong(ram, 24678);
            Entity(ram, 21430, GfxPlayers, 0, medicWalk, 32, 560, 576, 0, 120, Invisible);            // medics
            Entity(ram, 21470, GfxPlayers, 0, medicWalk, 32, 592, 576, 0, 120, Invisible);
            Entity(ram, 21510, GfxEntities, 0, 0, 16, 320, 576, 0, 0, Invisible);                     // terrain centre
        }

        static long ReadLong(Ram ram, int address)
        {
            int d = address + Ram.ToDisk;
            return ((long)ram.Bytes[d] << 24) | ((long)ram.Bytes[d + 1] << 16) | ((long)ram.Bytes[d + 2] << 8) | ram.Bytes[d + 3];
        }

        // Team 1 (initial direction 0) defends the bottom goal; team 2 is its half-turn.
        static readonly int[] Positions = { 0, 1, 1, 2, 2, 2, 3, 3, 4 };
        static readonly int[,] Launch = { { 320, 1064 }, { 224, 960 }, { 416, 960 }, { 160, 800 }, { 320, 832 }, { 480, 800 }, { 224, 672 }, { 416, 672 }, { 320, 640 } };
        static readonly int[,] Zones = {
            { 256, 384, 1024, 1104 }, { 48, 320, 704, 1104 }, { 320, 592, 704, 1104 },
            { 48, 256, 384, 896 }, { 192, 448, 384, 896 }, { 384, 592, 384, 896 },
            { 48, 320, 48, 640 }, { 320, 592, 48, 640 }, { 160, 480, 48, 576 } };
        const int Health = 128;

        static void Players(Ram ram)
        {
            int stand0 = (int)ReadLong(ram, 24102), stand4 = (int)ReadLong(ram, 24102 + 16);
            for (int team = 0; team < 2; team++)
                for (int i = 0; i < 9; i++)
                {
                    int address = (team == 0 ? 0x4BB2 : 0x4FB4) + i * 114;
                    int dir = team == 0 ? 0 : 4;
                    // Line-up spots (also the presentation spots at match over), then the launch
                    // spot and zone.
                    int x = team == 0 ? 64 + 64 * i : 576 - 64 * i, y = team == 0 ? 736 : 416;
                    int lx = Launch[i, 0], ly = Launch[i, 1];
                    int x1 = Zones[i, 0], x2 = Zones[i, 1], y1 = Zones[i, 2], y2 = Zones[i, 3];
                    if (team == 1)
                    {
                        lx = 640 - lx; ly = 1152 - ly;
                        int t = x1; x1 = 640 - x2; x2 = 640 - t;
                        t = y1; y1 = 1152 - y2; y2 = 1152 - t;
                    }
                    Entity(ram, address, GfxPlayers, ThinkIdle, team == 0 ? stand0 : stand4, 32, x, y, dir, dir, team == 0 ? Team1 : 0);
                    ram.Words(address + 40, 0, lx, ly, lx, ly, (x1 + x2) / 2, (y1 + y2) / 2, x1, x2, y1, y2);
                    ram.ByteList(address + 69, Health, dir, Positions[i], 100, 100, 100, 100, 100, 100, 100, 100);
                    ram.Long(address + 92, (team == 0 ? 0x40A6 : 0x412A) + i * 11);
                }
        }

        static readonly string[] Surnames = {
            "ADAMS", "BROOK", "CLARK", "DUNN", "ELLIS", "FROST", "GRANT", "HAYES", "IRWIN", "JONES", "KERR", "LOWE",
            "MASON", "NASH", "OWEN", "PRICE", "QUINN", "REID", "SHAW", "TATE", "UPTON", "VANCE", "WEBB", "YOUNG",
            "ABBOT", "BAINES", "COLE", "DALE", "EATON", "FLYNN", "GOLD", "HART", "INCE", "JAMES", "KEMP", "LAMB",
            "MOSS", "NOBLE", "OAKES", "PAGE", "ROSS", "SALT", "TODD" };

        /// <summary>
        /// Attribute records, persons and stars. A person's name pointer points at a string in
        /// the name area from 0x1000.
        /// </summary>
        static void People(Ram ram)
        {
            int name = 0x1000, n = 0;
            Action<int, int, int> person = (address, attributes, id) =>
            {
                ram.Long(address, attributes);
                ram.Long(address + 4, name);
                ram.Word(address + 8, id);
                ram.Words(address + 10, 0, 0);
                ram.String(name, Surnames[n++ % Surnames.Length]);
                name += 8;
            };
            int[] bench = { 1, 2, 3 };
            for (int team = 0; team < 2; team++)
                for (int i = 0; i < 12; i++)
                {
                    int attributes = (team == 0 ? 0x40A6 : 0x412A) + i * 11;
                    int pos = i < 9 ? Positions[i] : bench[i - 9];
                    ram.ByteList(attributes, Health, team == 0 ? 0 : 4, pos, 100, 100, 100, 100, 100, 100, 100, 100);
                    person((team == 0 ? 0x421A : 0x4300) + i * 14, attributes, team * 12 + i);
                }
            ram.ByteList(0x41AE, Health, 0, 1, 100, 100, 100, 100, 100, 100, 100, 100);
            person(0x42C2, 0x41AE, 24);
            for (int i = 0; i < 18; i++)
            {
                int attributes = 0x43D8 + i * 11;
                ram.ByteList(attributes, Health, 0, i % 5, 150, 150, 150, 150, 150, 150, 150, 150);
                person(0x449E + i * 18, attributes, 25 + i);
                ram.Words(0x449E + i * 18 + 14, 0, 0);
            }
        }

        static readonly string[,] TeamNames = {
            { "RED HAWKS", "HAWKS" }, { "BLUE OWLS", "OWLS" }, { "GREY WOLVES", "WOLFS" }, { "GOLD BEARS", "BEARS" },
            { "IRON FOXES", "FOXES" }, { "JADE SHARKS", "SHARK" }, { "LIME FROGS", "FROGS" }, { "PINK CRABS", "CRABS" },
            { "TEAL BULLS", "BULLS" }, { "RUST CROWS", "CROWS" }, { "SNOW LYNX", "LYNX" }, { "SAND VIPERS", "VIPER" },
            { "ASH MOTHS", "MOTHS" }, { "OAK RAMS", "RAMS" }, { "ZINC BEES", "BEES" }, { "MINT YAKS", "YAKS" } };

        /// <summary>
        /// Team records in the layout Team.cs defines: full name, short name, then five groups
        /// of eight stats by position, each stat 100..250.
        /// </summary>
        static void Teams(Ram ram)
        {
            for (int t = 0; t < 17; t++)
            {
                int address = t < 16 ? 0x63D4 + t * 64 : 0x6394;
                ram.Text(address, 2, 2, t < 16 ? TeamNames[t, 0] : "PLAYER TWO");
                ram.Text(address + 16, 2, 6, t < 16 ? TeamNames[t, 1] : "TWO");
                for (int group = 0; group < 5; group++)
                    for (int stat = 0; stat < 8; stat++)
                        ram.Byte(address + 24 + group * 8 + stat, 110 + (t * 37 + group * 23 + stat * 11) % 130);
            }
        }
    }

    static class AmigaImages
    {
        static void Words(byte[] bytes, int offset, int[] words)
        {
            for (int i = 0; i < words.Length; i++)
            {
                bytes[offset + i * 2] = (byte)(words[i] >> 8);
                bytes[offset + i * 2 + 1] = (byte)words[i];
            }
        }

        /// <summary>
        /// 32 colours, 4 bits a channel: entry 0 the pitch, 13 the blue team, 15 the red.
        /// </summary>
        static int[] Palette(int tint)
        {
            int[] p = new int[32];
            for (int i = 0; i < 32; i++)
                p[i] = ((i % 16) * 0x111 + tint) & 0xFFF;
            p[0] = 0x060;
            p[13] = 0x04F;
            p[15] = 0xF00;
            return p;
        }

        public static byte[] BuildMatch()
        {
            byte[] bytes = new byte[112366];
            Words(bytes, 242, Palette(0));
            Words(bytes, 306, Palette(0x001));
            Words(bytes, 92564, Palette(0x100));
            // pitch.map: 40 by 72 tiles of the 374-tile pitch bank, 1-based; the lower half
            // uses the upper half's tiles mirrored (negative words), the middle row tile 162
            // (word 0).
            int[] map = new int[40 * 72];
            for (int j = 0; j < 72; j++)
                for (int i = 0; i < 40; i++)
                {
                    int mirror = 71 - j;
                    map[j * 40 + i] = j < 36 ? 1 + (j * 40 + i) % 357 : j == 36 ? 0 : -(1 + (mirror * 40 + i) % 357);
                }
            Words(bytes, 634, map);
            return bytes;
        }

        public static byte[] BuildIntro()
        {
            byte[] bytes = new byte[379104];
            Words(bytes, 168, Palette(0x010));
            return bytes;
        }
    }
}
