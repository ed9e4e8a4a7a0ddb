/*
 * Pulls the game's graphics out of raw disk and memory images for one platform version, decodes
 * them into bitmaps and serves them from one shared instance. The constructor sets Instance, then
 * an Init method builds the palettes and calls AddSprites once per byte range. AddSprites slices
 * the bytes, decodes them when given a palette, and appends bitmaps and raw bytes under a relative
 * file path, so repeated paths accumulate in call order. If the version's output folder is
 * missing, Write saves everything to disk. The static members read Instance, so the constructor
 * must run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;

namespace Speedball2
{
    public class SpriteManager
    {
        /// <summary>
        /// Set by the constructor. A second construction replaces it, and every static accessor
        /// then reads the newer instance.
        /// </summary>
        public static SpriteManager Instance;
        /// <summary>
        /// Bitmaps grouped by game role. One bank gathers ranges from several files, in the order
        /// the Init method adds them.
        /// </summary>
        private Dictionary<BankEnum, List<Bitmap>> _banksBitmaps;
        /// <summary>
        /// Keyed by the relative output path. Only paths first added with a palette get an entry,
        /// and the list is what Write saves as numbered PNGs.
        /// </summary>
        private Dictionary<string, List<Bitmap>> _banksBitmapsByString;
        /// <summary>
        /// Raw bytes of every range, concatenated per relative path, including ranges that are
        /// never decoded (screens, maps, palette-less fonts).
        /// </summary>
        private Dictionary<string, byte[]> _banksBytes;
        private VersionEnum _version;
        private Palette _paletteMenu;
        private Palette _paletteManager;
        private Palette _paletteMatch;
        private Palette _paletteMatchBlue;
        private Palette _paletteIntro;
        /// <summary>
        /// Palette slots used for the team colour brushes. Both Init methods set them to 15, 13 and
        /// 0.
        /// </summary>
        private int _indexRed;
        private int _indexBlue;
        private int _indexBackground;

        /// <summary>
        /// The version selects both the extraction table and the output folder name. Any value
        /// besides Atari and Amiga throws before anything is extracted.
        /// </summary>
        public SpriteManager(VersionEnum version)
        {
            Instance = this;
            _banksBitmaps = new Dictionary<BankEnum, List<Bitmap>>();
            _banksBitmapsByString = new Dictionary<string, List<Bitmap>>();
            _banksBytes = new Dictionary<string, byte[]>();
            _version = version;
            // Extraction must finish before Write, because Write only saves what the dictionaries
            // already hold.
            if (_version == VersionEnum.Atari)
                InitAtari();
            else if (_version == VersionEnum.Amiga)
                InitAmiga();
            else
                throw new Exception();
            string baseFolder;
            if (_version == VersionEnum.Atari)
                baseFolder = "Atari";
            else if (_version == VersionEnum.Amiga)
                baseFolder = "Amiga";
            else
                throw new Exception();
            // Export runs only when the folder is absent. Existing files are never refreshed;
            // deleting the folder makes the next start write them again.
            if (!Directory.Exists(baseFolder))
                Write(baseFolder);
        }

        /// <summary>
        /// Reads fixed Atari offsets. Each palette holds 16 two-byte entries, so 16 × 2 = 0x20
        /// bytes apart: match at 0x44e, manager at 0x46e, menu at 0x48e.
        /// </summary>
        private void InitAtari()
        {
            // disk refers to the same array as Game.AtariDisk, so the write below changes the
            // shared disk image for every later reader.
            byte[] disk = Game.AtariDisk;
            _indexBlue = 13;
            _indexRed = 15;
            _indexBackground = 0;
            // Palette
            _paletteMenu = new Palette(disk, Game.AtariRamToDisk(0x48e), 16, Palette.PaletteLookup.ST);
            _paletteManager = new Palette(disk, Game.AtariRamToDisk(0x46e), 16, Palette.PaletteLookup.ST);
            _paletteMatch = new Palette(disk, Game.AtariRamToDisk(0x44e), 16, Palette.PaletteLookup.ST);
            // Copies the blue entry (0x44e + 13 × 2 = 0x468) over the red one (0x44e + 15 × 2 =
            // 0x46c). The blue-team palette is then read from the altered bytes. This comes after
            // _paletteMatch is constructed and before _paletteMatchBlue.
            int value = ExtensionByte.ReadWord(Game.AtariDisk, Game.AtariRamToDisk(0x44e + _indexBlue * 2));
            ExtensionByte.WriteWord(disk, Game.AtariRamToDisk(0x44e + _indexRed * 2), value);
            _paletteMatchBlue = new Palette(disk, Game.AtariRamToDisk(0x44e), 16, Palette.PaletteLookup.ST);
            // Stadium in the Beginning
            AddSprites(BankEnum.ZZZ, Path.Combine("screens", "stadium.pc1")         , Game.AtariIntro,  3820, 28496, -1, -1, null             , Sprite.MasksEnum.Opaque);
            // Doors in the Beginning
            AddSprites(BankEnum.ZZZ, Path.Combine("screens", "doors.pc1")           , disk           , 36412, 28495, -1, -1, null             , Sprite.MasksEnum.Opaque);
            // Decodes the doors picture from the bytes just stored under its path. This needs the
            // preceding AddSprites call. Its palette becomes _paletteIntro, which logofont uses
            // next, so these steps must stay in this order.
            Pc1 doors = new Pc1(_banksBytes[Path.Combine("screens", "doors.pc1")], Sprite.MasksEnum.Opaque);
            _paletteIntro = doors._palette;
            // Stadium in the Beginning: Speedball II
            AddSprites(BankEnum.ZZZ, Path.Combine("fonts", "logofont.spr")          , disk          , 64908,  5632, 16, 16, _paletteIntro , Sprite.MasksEnum.Transparent);
            // Atari ranges all use the 4-plane overload. 9216 / (96 × 64 × 4 / 8 = 3072) gives 3
            // panels, which GetBitmap reads as indices 0 to 2.
            AddSprites(BankEnum.DiamondDat, Path.Combine("blocks", "diamond.dat")   , disk         ,408938,  9216, 96, 64, _paletteMatch  , Sprite.MasksEnum.Opaque);
            AddSprites(BankEnum.DmndfontSpr, Path.Combine("fonts", "dmndfont.spr")  , disk         ,418154,  1152,  8,  8, _paletteMatch  , Sprite.MasksEnum.Opaque);
            AddSprites(BankEnum.DigitSpr, Path.Combine("fonts", "digits.spr")       , disk         ,408618,   320,  8,  8, _paletteMatch  , Sprite.MasksEnum.Opaque);
            // 2560 / (320 × 16 × 4 / 8) = 1, so the status bar is a single bitmap at index 0.
            AddSprites(BankEnum.StatusDat, Path.Combine("blocks", "status.dat")     , disk         ,406058,  2560,320, 16, _paletteMatch  , Sprite.MasksEnum.Opaque);
            // A null palette stores only the raw bytes. Width and height are then unused and no
            // PNG folder is made for this path.
            AddSprites(BankEnum.ZZZ, Path.Combine("screens", "border.pc1")          , disk         ,420352, 22469, -1, -1, null           , Sprite.MasksEnum.Opaque);
            AddSprites(BankEnum.ZZZ, Path.Combine("blocks", "blocks.dat")           , disk         ,442822, 22144, 16, 16, _paletteManager, Sprite.MasksEnum.Opaque);
            // A path is first added with or without a palette. Later calls for the same path must
            // match that choice, because only the first call creates the bitmap list.
            AddSprites(BankEnum.ZZZ, Path.Combine("fonts", "leagfont.spr")          , disk         ,464966,  1632,  8,  8, _paletteMenu   , Sprite.MasksEnum.Transparent);
            AddSprites(BankEnum.ZZZ, Path.Combine("fonts", "bigfont.spr")           , disk         ,466598,  4864, 16, 16, _paletteMenu   , Sprite.MasksEnum.Transparent);
            AddSprites(BankEnum.ZZZ, Path.Combine("fonts", "small1.spr")            , disk         ,471462,   928,  8,  8, _paletteMenu   , Sprite.MasksEnum.Opaque);
            AddSprites(BankEnum.ZZZ, Path.Combine("fonts", "small2.spr")            , disk         ,472390,  1024,  8,  8, _paletteMenu   , Sprite.MasksEnum.Opaque);
            AddSprites(BankEnum.ZZZ, Path.Combine("fonts", "mngrfont.spr")          , disk         ,473414,   576,  8,  8, _paletteManager, Sprite.MasksEnum.Opaque);
            AddSprites(BankEnum.ZZZ, Path.Combine("fonts", "cashfont.spr")          , disk         ,474854,   320,  8,  8, _paletteManager, Sprite.MasksEnum.Transparent);
            AddSprites(BankEnum.ZZZ, Path.Combine("fonts", "tinyfont.spr")          , disk         ,475174,  1184,  8,  8, _paletteManager, Sprite.MasksEnum.Transparent);
            // Has sizes but no palette, so only its bytes are kept.
            AddSprites(BankEnum.ZZZ, Path.Combine("fonts", "lastfont.spr")          , disk         ,476358,  1152,  8,  8, null           , Sprite.MasksEnum.Transparent);
            // The five buttons.spr ranges append to one bitmap list and one byte file in this
            // order: 16, 44, 37, 270 and 45 tiles, giving PNG indices 000 to 411.
            AddSprites(BankEnum.ZZZ, Path.Combine("sprites", "buttons.spr")         , disk         ,477510,  2048, 16, 16, _paletteManager, Sprite.MasksEnum.Opaque);
            AddSprites(BankEnum.ZZZ, Path.Combine("sprites", "buttons.spr")         , disk         ,479558, 22528, 32, 32, _paletteManager, Sprite.MasksEnum.Opaque);
            AddSprites(BankEnum.ZZZ, Path.Combine("sprites", "buttons.spr")         , disk         ,502086, 18944, 32, 32, _paletteManager, Sprite.MasksEnum.Opaque);
            AddSprites(BankEnum.ZZZ, Path.Combine("sprites", "buttons.spr")         , disk         ,521030, 34560, 16, 16, _paletteManager, Sprite.MasksEnum.Opaque);
            AddSprites(BankEnum.ZZZ, Path.Combine("sprites", "buttons.spr")         , disk         ,555590,  5760, 16, 16, _paletteManager, Sprite.MasksEnum.Opaque);
            AddSprites(BankEnum.ZZZ, Path.Combine("screens", "reward.pc1")          , disk         ,561350, 20738, -1, -1, null           , Sprite.MasksEnum.Opaque);
            AddSprites(BankEnum.ZZZ, Path.Combine("screens", "defeat.pc1")          , disk         ,582088, 16904, -1, -1, null           , Sprite.MasksEnum.Opaque);
            AddSprites(BankEnum.ZZZ, Path.Combine("screens", "victory1.pc1")        , disk         ,598992, 12213, -1, -1, null           , Sprite.MasksEnum.Opaque);
            AddSprites(BankEnum.ZZZ, Path.Combine("screens", "victory2.pc1")        , disk         ,611206, 12230, -1, -1, null           , Sprite.MasksEnum.Opaque);
            AddSprites(BankEnum.ZZZ, Path.Combine("screens", "victory3.pc1")        , disk         ,623436, 12249, -1, -1, null           , Sprite.MasksEnum.Opaque);
            AddSprites(BankEnum.ZZZ, Path.Combine("screens", "victory4.pc1")        , disk         ,635686, 12212, -1, -1, null           , Sprite.MasksEnum.Opaque);
            AddSprites(BankEnum.Entities, Path.Combine("sprites", "balls.spr")      , disk         ,648192,  2816, 16, 16, _paletteMatch  , Sprite.MasksEnum.Transparent);
            AddSprites(BankEnum.Entities, Path.Combine("sprites", "balls.spr")      , disk         ,651008,  1536, 16, 16, _paletteMatch  , Sprite.MasksEnum.Transparent);
            AddSprites(BankEnum.Entities, Path.Combine("sprites", "balls.spr")      , disk         ,652544,   128, 16, 16, _paletteMatch  , Sprite.MasksEnum.Transparent);
            AddSprites(BankEnum.Entities, Path.Combine("sprites", "types.spr")      , disk         ,652672,  1024, 16, 16, _paletteMatch  , Sprite.MasksEnum.Opaque);
            AddSprites(BankEnum.Entities, Path.Combine("sprites", "types.spr")      , disk         ,653696,  1536, 16, 16, _paletteMatch  , Sprite.MasksEnum.Opaque);
            AddSprites(BankEnum.Entities, Path.Combine("sprites", "balls.spr")      , disk         ,655232,  1664, 16, 16, _paletteMatch  , Sprite.MasksEnum.Opaque);
            AddSprites(BankEnum.Entities, Path.Combine("sprites", "balls.spr")      , disk         ,656896,  1536, 16, 16, _paletteMatch  , Sprite.MasksEnum.Opaque);
            AddSprites(BankEnum.Entities, Path.Combine("sprites", "balls.spr")      , disk         ,658432,  1024, 16, 16, _paletteMatch  , Sprite.MasksEnum.Opaque);
            AddSprites(BankEnum.Entities, Path.Combine("sprites", "balls.spr")      , disk         ,659456,   256, 16, 16, _paletteMatch  , Sprite.MasksEnum.Opaque);
            // The blue bank below decodes this same offset and length again with
            // _paletteMatchBlue, so both banks hold the same frames in different team colours.
            AddSprites(BankEnum.PlayersSpr, Path.Combine("sprites", "players.spr")  , disk         ,659712, 61440, 32, 32, _paletteMatch  , Sprite.MasksEnum.Transparent);
            AddSprites(BankEnum.PlayersSpr, Path.Combine("sprites", "medic.spr")    , disk         ,721152,  5120, 32, 32, _paletteMatch  , Sprite.MasksEnum.Transparent);
            AddSprites(BankEnum.PlayersSpr, Path.Combine("sprites", "medic.spr")    , disk         ,726272,  2560, 32, 32, _paletteMatch  , Sprite.MasksEnum.Transparent);
            AddSprites(BankEnum.PlayersSpr, Path.Combine("sprites", "players.spr")  , disk         ,728832,  1024, 32, 32, _paletteMatch  , Sprite.MasksEnum.Opaque);
            AddSprites(BankEnum.PlayersSpr, Path.Combine("sprites", "medic.spr")    , disk         ,729856,  5120, 32, 32, _paletteMatch  , Sprite.MasksEnum.Opaque);
            AddSprites(BankEnum.PlayersSprBlue, Path.Combine("sprites", "players_blue.spr"), disk  ,659712, 61440, 32, 32, _paletteMatchBlue, Sprite.MasksEnum.Transparent);
            AddSprites(BankEnum.PlayersSprBlue, Path.Combine("sprites", "medic_blue.spr"), disk    ,721152,  5120, 32, 32, _paletteMatchBlue, Sprite.MasksEnum.Transparent);
            AddSprites(BankEnum.PitchDat, Path.Combine("blocks", "pitch.dat")       , disk        ,735232,  4608, 32, 32, _paletteMatch   , Sprite.MasksEnum.Opaque);
            // 10240 / (640 × 32 × 4 / 8 = 10240) yields one wide strip. It sits between the 9 and
            // 28 tiles of the neighbouring ranges in the PitchDat bank.
            AddSprites(BankEnum.PitchDat, Path.Combine("blocks", "pitch.dat")       , disk        ,739840, 10240,640, 32, _paletteMatch   , Sprite.MasksEnum.Opaque);
            AddSprites(BankEnum.PitchDat, Path.Combine("blocks", "pitch.dat")       , disk        ,750080, 14336, 32, 32, _paletteMatch   , Sprite.MasksEnum.Opaque);
            // 473414 + 576 = 473990, and 473990 + 864 = 474854, so this range fills the exact gap
            // between mngrfont and cashfont.
            AddSprites(BankEnum.ZZZ, Path.Combine("fonts", "unknown.spr")           , disk        ,473990,   864,  8,  8, _paletteManager, Sprite.MasksEnum.Opaque);
        }

        /// <summary>
        /// Amiga palettes hold 32 two-byte entries, 64 bytes each. Match at 242 plus 64 gives
        /// manager at 306.
        /// </summary>
        private void InitAmiga()
        {
            byte[] disk = Game.AmigaDisk;
            _indexBlue = 13;
            _indexRed = 15;
            _indexBackground = 0;
            // Palette
            _paletteMenu = new Palette(Game.AmigaMatch, 92564, 32, Palette.PaletteLookup.Amiga);
            _paletteManager = new Palette(Game.AmigaMatch, 306, 32, Palette.PaletteLookup.Amiga);
            _paletteMatch = new Palette(Game.AmigaMatch, 242, 32, Palette.PaletteLookup.Amiga);
            // Same blue-over-red copy as on Atari: entry 13 at 242 + 26 = 268 overwrites entry 15
            // at 242 + 30 = 272. It writes into the shared Game.AmigaMatch array, between the two
            // palette constructions.
            int value = ExtensionByte.ReadWord(Game.AmigaMatch, 242 + _indexBlue * 2);
            ExtensionByte.WriteWord(Game.AmigaMatch, 242 + _indexRed * 2, value);
            _paletteMatchBlue = new Palette(Game.AmigaMatch, 242, 32, Palette.PaletteLookup.Amiga);
            // Unlike Atari, the intro palette comes from a fixed offset in the intro image, not
            // from the doors picture.
            _paletteIntro = new Palette(Game.AmigaIntro, 168, 32, Palette.PaletteLookup.Amiga);
            // Stadium in the Beginning
            AddSprites(BankEnum.ZZZ, Path.Combine("screens", "stadium.ilbm")          , Game.AmigaIntro,    302686,  36528, -1, -1,    null, Sprite.MasksEnum.Opaque);
            // Doors in the Beginning
            AddSprites(BankEnum.ZZZ, Path.Combine("screens", "doors.ilbm")            , Game.AmigaIntro,    339214,  33010, -1, -1,    null, Sprite.MasksEnum.Opaque);
            // Stadium in the Beginning: Speedball II
            AddSprites(BankEnum.ZZZ, Path.Combine("fonts", "logofont.spr")            , Game.AmigaIntro,    372224,   6880, 16, 16, 5, _paletteIntro , Sprite.MasksEnum.Transparent);
            // Amiga tiles here pass 5 planes: 96 × 64 × 5 / 8 = 3840 bytes per panel, and 11520 /
            // 3840 = 3 panels, as on Atari.
            AddSprites(BankEnum.DiamondDat, Path.Combine("blocks", "diamond.dat")     , Game.AmigaMatch,     95166,  11520, 96, 64, 5, _paletteMatch  , Sprite.MasksEnum.Opaque);
            AddSprites(BankEnum.DmndfontSpr, Path.Combine("fonts", "dmndfont.spr")    , Game.AmigaMatch,    110526,   1440,  8,  8, 5, _paletteMatch  , Sprite.MasksEnum.Opaque);
            AddSprites(BankEnum.DigitSpr, Path.Combine("fonts", "digits.spr")         , Game.AmigaMatch,    111966,    400,  8,  8, 5, _paletteMatch  , Sprite.MasksEnum.Opaque);
            // The status bar is read with 4 planes from the disk image: 2560 / (320 × 16 × 4 / 8)
            // = 1 bitmap.
            AddSprites(BankEnum.StatusDat, Path.Combine("blocks", "status.dat")       , disk,               426904,   2560,320, 16, 4, _paletteMatch  , Sprite.MasksEnum.Opaque);
            AddSprites(BankEnum.ZZZ, Path.Combine("screens", "border.ilbm")           , disk,               429568,  30062, -1, -1,    null        , Sprite.MasksEnum.Opaque);
            AddSprites(BankEnum.ZZZ, Path.Combine("blocks", "blocks.dat")             , disk,               459630,  27680, 16, 16, 5, _paletteManager, Sprite.MasksEnum.Opaque);
            AddSprites(BankEnum.ZZZ, Path.Combine("fonts", "leagfont.spr")            , disk,               487310,   2040,  8,  8, 5, _paletteMenu   , Sprite.MasksEnum.Transparent);
            AddSprites(BankEnum.ZZZ, Path.Combine("fonts", "bigfont.spr")             , disk,               489350,   6080, 16, 16, 5, _paletteMenu   , Sprite.MasksEnum.Transparent);
            AddSprites(BankEnum.ZZZ, Path.Combine("fonts", "small1.spr")              , disk,               495430,   1120,  8,  8, 5, _paletteMenu   , Sprite.MasksEnum.Opaque);
            AddSprites(BankEnum.ZZZ, Path.Combine("fonts", "small2.spr")              , disk,               496550,   1120,  8,  8, 5, _paletteMenu   , Sprite.MasksEnum.Opaque);
            AddSprites(BankEnum.ZZZ, Path.Combine("fonts", "mngrfont.spr")            , disk,               497670,    720,  8,  8, 5, _paletteManager, Sprite.MasksEnum.Opaque);
            AddSprites(BankEnum.ZZZ, Path.Combine("fonts", "cashfont.spr")            , disk,               498390,    400,  8,  8, 5, _paletteManager, Sprite.MasksEnum.Transparent);
            AddSprites(BankEnum.ZZZ, Path.Combine("fonts", "tinyfont.spr")            , disk,               498790,   1440,  8,  8, 5, _paletteManager, Sprite.MasksEnum.Transparent);
            AddSprites(BankEnum.ZZZ, Path.Combine("fonts", "lastfont.spr")            , disk,               500230,   1440,  8,  8, 5, null           , Sprite.MasksEnum.Transparent);
            AddSprites(BankEnum.ZZZ, Path.Combine("sprites", "buttons.spr")           , disk,               501670,   2560, 16, 16, 5, _paletteManager, Sprite.MasksEnum.Opaque);
            AddSprites(BankEnum.ZZZ, Path.Combine("sprites", "buttons.spr")           , disk,               504230,  20480, 32, 32, 5, _paletteManager, Sprite.MasksEnum.Opaque);
            AddSprites(BankEnum.ZZZ, Path.Combine("sprites", "buttons.spr")           , disk,               524710,  23680, 32, 32, 5, _paletteManager, Sprite.MasksEnum.Opaque);
            // No plane count is given, so the overload supplies 4: 34560 / 128 = 270 tiles, the
            // same count as the Atari range.
            AddSprites(BankEnum.ZZZ, Path.Combine("sprites", "buttons.spr")           , disk,               548390,  34560, 16, 16, _paletteManager, Sprite.MasksEnum.Opaque);
            AddSprites(BankEnum.ZZZ, Path.Combine("sprites", "buttons.spr")           , disk,               582950,   7200, 16, 16, 5, _paletteManager, Sprite.MasksEnum.Opaque);
            AddSprites(BankEnum.ZZZ, Path.Combine("screens", "reward.ilbm")           , disk,               592896,  27646, -1, -1,    null        , Sprite.MasksEnum.Opaque);
            AddSprites(BankEnum.ZZZ, Path.Combine("screens", "defeat.ilbm")           , disk,               620544,  22210, -1, -1,    null        , Sprite.MasksEnum.Opaque);
            AddSprites(BankEnum.ZZZ, Path.Combine("screens", "victory1.ilbm")         , disk,               643072,  16376, -1, -1,    null        , Sprite.MasksEnum.Opaque);
            AddSprites(BankEnum.ZZZ, Path.Combine("screens", "victory2.ilbm")         , disk,               659456,  16328, -1, -1,    null        , Sprite.MasksEnum.Opaque);
            AddSprites(BankEnum.ZZZ, Path.Combine("screens", "victory3.ilbm")         , disk,               675840,  16298, -1, -1,    null        , Sprite.MasksEnum.Opaque);
            AddSprites(BankEnum.ZZZ, Path.Combine("screens", "victory4.ilbm")         , disk,               692224,  16272, -1, -1,    null        , Sprite.MasksEnum.Opaque);
            // The Entities and the first player and medic ranges omit the count and decode as 4
            // planes, like their Atari equivalents.
            AddSprites(BankEnum.Entities, Path.Combine("sprites", "balls.spr")        , disk,               708608,   2816, 16, 16, _paletteMatch  , Sprite.MasksEnum.Transparent);
            AddSprites(BankEnum.Entities, Path.Combine("sprites", "balls.spr")        , disk,               711424,   1536, 16, 16, _paletteMatch  , Sprite.MasksEnum.Transparent);
            AddSprites(BankEnum.Entities, Path.Combine("sprites", "balls.spr")        , disk,               712960,    128, 16, 16, _paletteMatch  , Sprite.MasksEnum.Transparent);
            AddSprites(BankEnum.Entities, Path.Combine("sprites", "types.spr")        , disk,               713088,   1024, 16, 16, _paletteMatch  , Sprite.MasksEnum.Opaque);
            AddSprites(BankEnum.Entities, Path.Combine("sprites", "types.spr")        , disk,               714112,   1536, 16, 16, _paletteMatch  , Sprite.MasksEnum.Opaque);
            AddSprites(BankEnum.Entities, Path.Combine("sprites", "balls.spr")        , disk,               715648,   1536, 16, 16, _paletteMatch  , Sprite.MasksEnum.Transparent);
            AddSprites(BankEnum.Entities, Path.Combine("sprites", "balls.spr")        , disk,               717184,   1536, 16, 16, _paletteMatch  , Sprite.MasksEnum.Transparent);
            AddSprites(BankEnum.Entities, Path.Combine("sprites", "balls.spr")        , disk,               718720,   1024, 16, 16, _paletteMatch  , Sprite.MasksEnum.Transparent);
            AddSprites(BankEnum.Entities, Path.Combine("sprites", "balls.spr")        , disk,               719744,    256, 16, 16, _paletteMatch  , Sprite.MasksEnum.Opaque);
            AddSprites(BankEnum.PlayersSpr, Path.Combine("sprites", "players.spr")    , disk,               720000,  61440, 32, 32, _paletteMatch  , Sprite.MasksEnum.Transparent);
            AddSprites(BankEnum.PlayersSpr, Path.Combine("sprites", "medic.spr")      , disk,               781440,   5120, 32, 32, _paletteMatch  , Sprite.MasksEnum.Transparent);
            AddSprites(BankEnum.PlayersSpr, Path.Combine("sprites", "medic.spr")      , disk,               786560,   2560, 32, 32, _paletteMatch  , Sprite.MasksEnum.Transparent);
            // With 5 planes a 32×32 frame is 640 bytes, so 1280 bytes give 2 frames and the next
            // range gives 1.
            AddSprites(BankEnum.PlayersSpr, Path.Combine("sprites", "players.spr")    , disk,               789120,   1280, 32, 32, 5, _paletteMatch  , Sprite.MasksEnum.Opaque);
            AddSprites(BankEnum.PlayersSpr, Path.Combine("sprites", "players.spr")    , disk,               790400,    640, 32, 32, 5, _paletteMatch  , Sprite.MasksEnum.Opaque);
            AddSprites(BankEnum.PlayersSpr, Path.Combine("sprites", "medic.spr")      , disk,               791040,   6400, 32, 32, 5, _paletteMatch  , Sprite.MasksEnum.Opaque);
            AddSprites(BankEnum.PlayersSprBlue, Path.Combine("sprites", "players_blue.spr"), disk,          720000,  61440, 32, 32, _paletteMatchBlue, Sprite.MasksEnum.Transparent);
            AddSprites(BankEnum.PlayersSprBlue, Path.Combine("sprites", "medic_blue.spr")  , disk,          781440,   5120, 32, 32, _paletteMatchBlue, Sprite.MasksEnum.Transparent);
            // One 5-plane range of 16×16 tiles: 59840 / 160 = 374 tiles. Atari has three ranges of
            // 32×32 tiles instead.
            AddSprites(BankEnum.PitchDat, Path.Combine("blocks", "pitch.dat")         , disk,               797696,  59840, 16, 16, 5, _paletteMatch  , Sprite.MasksEnum.Opaque);
            // The path has no directory part, so Write saves it straight under the version folder.
            // It is read from the match image and kept only as bytes.
            AddSprites(BankEnum.ZZZ, @"pitch.map"                                     , Game.AmigaMatch,       634,   5760, -1, -1,    null        , Sprite.MasksEnum.Opaque);
        }

        #region Extract
        /// <summary>
        /// Defaults to 4 bitplanes. Every Atari call goes through this overload, so Atari tile
        /// counts are always based on 4 planes.
        /// </summary>
        private Bitmap[] AddSprites(BankEnum bank, string filename, byte[] bytes, int offset, int length, int width, int height, Palette palette, Sprite.MasksEnum mask)
        {
            return AddSprites(bank, filename, bytes, offset, length, width, height, 4, palette, mask);
        }

        /// <summary>
        /// Returns the decoded bitmaps, or null when no palette is given. The raw section is stored
        /// either way.
        /// </summary>
        private Bitmap[] AddSprites(BankEnum bank, string filename, byte[] bytes, int offset, int length, int width, int height, int bitplanes, Palette palette, Sprite.MasksEnum mask)
        {
            if (!_banksBitmapsByString.ContainsKey(filename))
            {
                if (palette != null)
                    _banksBitmapsByString.Add(filename, new List<Bitmap>());
                _banksBytes.Add(filename, new byte[0]);
            }
            // Extract takes length bytes from offset. The same source can be sliced again by later
            // calls, as the blue player banks do.
            byte[] section = ExtensionByte.Extract(bytes, offset, length);
            Bitmap[] bitmaps = null;
            if (palette != null)
            {
                bitmaps = CreateBitmaps(section, width, height, bitplanes, palette, mask);
                _banksBitmapsByString[filename].AddRange(bitmaps);
                AddBitmaps(bank, bitmaps);
            }
            // Appends the section, so a path used by several calls ends up holding its ranges back
            // to back in call order.
            _banksBytes[filename] = ExtensionByte.Concat(_banksBytes[filename], section);
            return bitmaps;
        }

        /// <summary>
        /// Creates the bank list on first use. Bitmaps are appended, never replaced.
        /// </summary>
        private void AddBitmaps(BankEnum bank, Bitmap[] bitmaps)
        {
            if (!_banksBitmaps.ContainsKey(bank))
                _banksBitmaps.Add(bank, new List<Bitmap>());
            _banksBitmaps[bank].AddRange(bitmaps);
        }

        private Bitmap[] CreateBitmaps(byte[] bytes, int width, int height, int bitplanes, Palette palette, Sprite.MasksEnum mask)
        {
            // Tile count is bytes divided by bytes per tile, with integer division. Example: 16×16
            // at 4 planes is 128 bytes, so 2048 bytes give 16 tiles and any remainder is dropped.
            int count = bytes.Length / (width * height * bitplanes / 8);
            if (_version == VersionEnum.Atari)
            {
                // Atari data is always decoded as 4 interleaved planes, whatever bitplanes
                // says. The extra argument is 2 for tiles wider than 8 pixels and 1 otherwise.
                return Sprite.CreateBitmaps(bytes, 0, count, width, height, 4, Sprite.ModesEnum.Interleaved, width > 8 ? 2 : 1, palette, 0, mask);
            }
            else if (_version == VersionEnum.Amiga)
            {
                // Amiga data is planar and uses the requested plane count, with -1 in the argument
                // that Atari sets to 1 or 2.
                return Sprite.CreateBitmaps(bytes, 0, count, width, height, bitplanes, Sprite.ModesEnum.Planar, -1, palette, 0, mask);
            }
            else
                throw new Exception();
        }
        #endregion

        #region Write
        /// <summary>
        /// Saves each decoded path as a folder of PNGs, then each path's raw bytes as a file, all
        /// under baseFolder.
        /// </summary>
        private void Write(string baseFolder)
        {
            foreach (var entry in _banksBitmapsByString)
            {
                List<Bitmap> bitmaps = entry.Value;
                if (bitmaps == null)
                    continue;
                string gamePath = entry.Key;
                string gameFolder = Path.GetDirectoryName(gamePath);
                string gameFilenameExtension = Path.GetFileName(gamePath);
                // The file name becomes a folder with dots replaced by underscores, e.g.
                // sprites/buttons.spr becomes <base>/sprites/buttons_spr.
                string gameSpriteFolder = Path.Combine(Path.Combine(baseFolder, gameFolder), gameFilenameExtension.Replace('.', '_'));
                if (!Directory.Exists(gameSpriteFolder))
                    Directory.CreateDirectory(gameSpriteFolder);
                for (int i = 0; i < bitmaps.Count; i++)
                {
                    // Indices are padded to three digits (7 becomes 007). From 1000 on, names grow
                    // to four digits and no longer sort as text.
                    string filenameImage = Path.Combine(gameSpriteFolder, string.Format("{0}.png", i.ToString().PadLeft(3, '0')));
                    bitmaps[i].Save(filenameImage, ImageFormat.Png);
                }
            }
            // Runs over every stored path, including those without bitmaps. This is the only place
            // screens and pitch.map reach disk.
            foreach (var entry in _banksBytes)
            {
                string gamePath = entry.Key;
                byte[] bytes = entry.Value;
                string filename = Path.Combine(baseFolder, gamePath);
                string folder = Path.GetDirectoryName(filename);
                if (!Directory.Exists(folder))
                    Directory.CreateDirectory(folder);
                ExtensionByte.WriteToFile(bytes, filename);
            }
        }
        #endregion

        #region Static
        public static Brush BlueBrush
        {
            // The three brushes always come from the red-team match palette, at slots 13, 15 and
            // 0.
            get { return Instance._paletteMatch.GetBrush(Instance._indexBlue); }
        }

        public static Brush RedBrush
        {
            get { return Instance._paletteMatch.GetBrush(Instance._indexRed); }
        }

        public static Brush BackgroundBrush
        {
            get { return Instance._paletteMatch.GetBrush(Instance._indexBackground); }
        }

        /// <summary>
        /// The dictionary indexer throws KeyNotFoundException for a bank that never received
        /// bitmaps.
        /// </summary>
        public static List<Bitmap> GetBank(BankEnum bank)
        {
            return Instance._banksBitmaps[bank];
        }

        /// <summary>
        /// The key must be built with Path.Combine exactly as in the Init methods, e.g.
        /// Path.Combine("screens", "doors.pc1"), so the separator matches.
        /// </summary>
        public static byte[] GetBankBytes(string bank)
        {
            return Instance._banksBytes[bank];
        }

        /// <summary>
        /// The fixed indices depend on the order of ranges added to the DiamondDat and StatusDat
        /// banks. Reordering those calls changes which panel is returned.
        /// </summary>
        public static Bitmap GetBitmap(BitmapEnum bank)
        {
            if (bank == BitmapEnum.PanelGoal)
                return Instance._banksBitmaps[BankEnum.DiamondDat][0];
            else if (bank == BitmapEnum.PanelInjured)
                return Instance._banksBitmaps[BankEnum.DiamondDat][1];
            else if (bank == BitmapEnum.PanelBackground)
                return Instance._banksBitmaps[BankEnum.DiamondDat][2];
            else if (bank == BitmapEnum.Status)
                return Instance._banksBitmaps[BankEnum.StatusDat][0];
            else
                throw new Exception();
        }

        /// <summary>
        /// Defined only for Atari. The Amiga version throws, so callers must check Version first.
        /// </summary>
        public static int WallLeftIndex
        {
            get
            {
                if (Version == VersionEnum.Atari)
                    return 10;
                else if (Version == VersionEnum.Amiga)
                    throw new Exception();
                else
                    throw new Exception();
            }
        }

        public static int WallRightIndex
        {
            get
            {
                // Fixed at 14 past the left index, giving 24 on Atari.
                if (Version == VersionEnum.Atari)
                    return WallLeftIndex + 14;
                else if (Version == VersionEnum.Amiga)
                    throw new Exception();
                else
                    throw new Exception();
            }
        }

        public static VersionEnum Version
        {
            // Reads the shared instance. It throws NullReferenceException if no SpriteManager has
            // been constructed yet.
            get { return Instance._version; }
        }
        #endregion
    }
}
