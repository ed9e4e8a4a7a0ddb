/*
 * Builds one match from data read out of the embedded Atari disk image and then runs it. The
 * constructor wraps fixed-size records at computed disk offsets as Player, Attributes, Team,
 * Person and Star objects. It fills a MatchParam according to the chosen game type and hands it to
 * a new Match. Update and Screen both go through _match, which is assigned only at the end of the
 * constructor, so a Game must be fully constructed first. Static fields hold the resource byte
 * arrays and the shared myRandom generator.
 */
using System;
using System.Drawing;

namespace Speedball2 {
    public class Game {
        public Game() {
            Random r = new Random();
            // Seeds the static generator from two draws of a system Random. Because myRandom is
            // static, every new Game reseeds the generator for all code that reads Game.myRandom.
            myRandom = new MyRandom(r.Next(), r.Next());
            if (_debug) {
                // With _debug set, these constant seeds replace the random ones, so runs can be
                // repeated exactly.
                myRandom = new MyRandom(1658405584, 273784254);
            }

            // m_000001B3_Player_TeamsPlayer1
            Player[] playersTeam1 = new Player[9];
            for (int i = 0; i < 9; i++) {
                // Each record sits at base + i * Player.Size in Atari RAM, converted to a disk
                // position. For i = 0 that is AtariRamToDisk(0x4BB2) = 19378 - 1024 + 316928 =
                // 335282. The final true marks the first side, and the index i is passed through
                // as the player number.
                playersTeam1[i] = new Player(AtariDisk, AtariRamToDisk(0x4BB2 + i * Player.Size), i, true);
            }
            // m_000001B3_Player_TeamsPlayer2
            Player[] playersTeam2 = new Player[9];
            for (int i = 0; i < 9; i++) {
                // The same layout as team 1 from a different base; false marks the second side.
                playersTeam2[i] = new Player(AtariDisk, AtariRamToDisk(0x4FB4 + i * Player.Size), i, false);
            }
            // m_00000D33_Attributes_Team1
            Attributes[] attributesTeam1 = new Attributes[12];
            for (int i = 0; i < 12; i++) {
                // Attribute and person tables hold 12 entries per team, against 9 players.
                attributesTeam1[i] = new Attributes(AtariDisk, AtariRamToDisk(0x40A6 + i * Attributes.Size));
            }
            // m_00000D33_Attributes_Team2
            Attributes[] attributesTeam2 = new Attributes[12];
            for (int i = 0; i < 12; i++) {
                attributesTeam2[i] = new Attributes(AtariDisk, AtariRamToDisk(0x412A + i * Attributes.Size));
            }
            // m_00000D33_Attributes_Temp
            Attributes attributesTemp = new Attributes(AtariDisk, AtariRamToDisk(0x41AE));
            // m_000007C6_Team_Teams
            Team[] teams = new Team[16];
            for (int i = 0; i < 16; i++) {
                // The 16 league teams are stored one after another; the player-2 team record is
                // read separately from its own offset below.
                teams[i] = new Team(AtariDisk, AtariRamToDisk(0x63D4 + i * Team.Size));
            }
            // m_000007C6_Team_TeamPlayer2
            Team teamPlayer2 = new Team(AtariDisk, AtariRamToDisk(0x6394));
            // m_000008D9_Person_Team1
            Person[] personsTeam1 = new Person[12];
            for (int i = 0; i < 12; i++) {
                personsTeam1[i] = new Person(AtariDisk, AtariRamToDisk(0x421A + i * Person.Size));
            }
            // m_000008D9_Person_Team2
            Person[] personsTeam2 = new Person[12];
            for (int i = 0; i < 12; i++) {
                personsTeam2[i] = new Person(AtariDisk, AtariRamToDisk(0x4300 + i * Person.Size));
            }
            // m_000008D9_Person_Temp
            Person personTemp = new Person(AtariDisk, AtariRamToDisk(0x42C2));
            // m_00000D33_Star_Star
            Star[] stars = new Star[18];
            // Market attributes and stars are paired by index, with 18 of each, read from two
            // parallel tables.
            Attributes[] attributesMarket = new Attributes[18];
            for (int i = 0; i < 18; i++) {
                attributesMarket[i] = new Attributes(AtariDisk, AtariRamToDisk(0x43D8 + i * Attributes.Size));
                stars[i] = new Star(AtariDisk, AtariRamToDisk(0x449E + i * Star.Size));
            }

            // This value alone picks which branch below configures the match.
            GameTypeEnum gameType = GameTypeEnum.Knockout;
            if (_debug) {
                gameType = GameTypeEnum.Knockout;
            }
            MatchParam param = new MatchParam();
            param.gameType = gameType;
            param.playersTeam1 = playersTeam1;
            param.playersTeam2 = playersTeam2;
            param.attributesMarket = attributesMarket;
            param.attributesTeam1 = attributesTeam1;
            param.attributesTeam2 = attributesTeam2;
            param.attributesTemp = attributesTemp;
            param.personsTeam1 = personsTeam1;
            param.personsTeam2 = personsTeam2;
            param.personTemp = personTemp;
            // Clear unused stuff
            param.coinsCredits = -1;
            param.legDuration = -1;
            param.creditsEarnablePerMatch = -1;
            param.maxCreditsEarnableTeam1 = -1;
            param.maxCreditsEarnableTeam2 = -1;
            param.initialDirTeam1 = -1;
            param.team1 = null;
            param.team2 = null;
            param.creditsTeam1 = -1;
            param.creditsTeam2 = -1;
            param.minCreditsEarnable = -1;
            param.isComputerPlayer1 = false;
            param.isComputerPlayer2 = false;

            // m_000026E0_MatchParams_Params
            param.coinsCredits = 100;
            // These defaults stay in effect unless the branch for the game type overwrites them;
            // for example, Demo replaces legDuration with 0x14.
            param.legDuration = 90;
            param.creditsEarnablePerMatch = 0;
            param.maxCreditsEarnableTeam1 = 0;
            param.maxCreditsEarnableTeam2 = 0;
            param.initialDirTeam1 = 0;
            // The first two teams are the default pairing, kept by Practice and by the League and
            // Cup settings.
            param.team1 = teams[0];
            param.team2 = teams[1];
            param.creditsTeam1 = 1100;
            param.creditsTeam2 = 1100;
            param.minCreditsEarnable = 0;

            if (gameType == GameTypeEnum.TwoPlayers) {
                // 2 players
                sub_B5BA_InitTeams(teamPlayer2, teams);

                // In two-player mode, side one is teams[0] relabelled with the Player 1 texts,
                // while side two is the separate teamPlayer2 record rather than a league team.
                teams[0]._textFullName = TextPanel.GetText(TextEnum.Player1Full);
                teams[0]._textShortName = TextPanel.GetText(TextEnum.Player1Short);
                param.creditsEarnablePerMatch = 2000;
                // Both per-team caps mirror the per-match amount, 2000 here.
                param.maxCreditsEarnableTeam1 = param.creditsEarnablePerMatch;
                param.maxCreditsEarnableTeam2 = param.creditsEarnablePerMatch;
                param.team1 = teams[0];
                param.team2 = teamPlayer2;
                // Every one of the eight stats of all 12 entries per side is set to 0xaa (170);
                // the single-player modes use 0x64 (100).
                InitAllAttributesWithValue(attributesTeam1, 0xaa);
                InitAllAttributesWithValue(attributesTeam2, 0xaa);
                param.isComputerPlayer1 = false;
                param.isComputerPlayer2 = false;
                param.initialDirTeam1 = 0;
            } else if (gameType == GameTypeEnum.Knockout || gameType == GameTypeEnum.League || gameType == GameTypeEnum.Cup || gameType == GameTypeEnum.Practice) {
                // single player
                InitAllAttributesWithValue(attributesTeam1, 0x64);
                InitAllAttributesWithValue(attributesTeam2, 0x64);
                param.isComputerPlayer1 = false;
                param.isComputerPlayer2 = true;
                if (gameType == GameTypeEnum.Practice) {
                    // Practice
                    param.team1 = teams[0];
                    // Practice keeps the second side in the match, but flags each of its players
                    // invisible and turns off its computer control.
                    foreach (Player player in playersTeam2) {
                        player.Bit7_IsInvisible = true;
                    }
                    param.isComputerPlayer2 = false;
                } else if (gameType == GameTypeEnum.Knockout) {
                    // Knock out
                    sub_B5BA_InitTeams(teamPlayer2, teams);
                    param.creditsEarnablePerMatch = 1100;
                    param.maxCreditsEarnableTeam1 = 1100;
                    param.maxCreditsEarnableTeam2 = 1100;
                    param.team1 = teams[0];
                    param.team2 = teams[1];
                    // Knockout overrides the isComputerPlayer settings made just above, so both
                    // sides are computer-controlled.
                    param.isComputerPlayer1 = true;
                    param.isComputerPlayer2 = true;
                    // Redraws until the two sides differ. This always ends because there are 16
                    // teams. The draw uses myRandom, so the fixed debug seed also fixes which
                    // teams meet.
                    do {
                        // The two indices are drawn independently, so a match-up of a team against
                        // itself is possible and is rejected by the loop condition.
                        param.team1 = teams[myRandom.NextByte(15)];
                        param.team2 = teams[myRandom.NextByte(15)];
                    } while (param.team1 == param.team2);
                    // This must come after the draw so that each attribute array is paired with
                    // the team finally chosen, not with a team from a rejected draw.
                    param.team1.sub_903E_CopyAttributesFromGroups(attributesTeam1);
                    param.team2.sub_903E_CopyAttributesFromGroups(attributesTeam2);
                    param.initialDirTeam1 = 0;
                } else if (gameType == GameTypeEnum.League) {
                    // League
                    param.creditsEarnablePerMatch = 550;
                    param.maxCreditsEarnableTeam1 = param.creditsEarnablePerMatch;
                    param.maxCreditsEarnableTeam2 = param.creditsEarnablePerMatch;
                    sub_B5BA_InitTeams(teamPlayer2, teams);
                    param.initialDirTeam1 = 0;
                    param.minCreditsEarnable = 300;
                    throw new Exception();
                }else if (gameType == GameTypeEnum.Cup) {
                    // Cup
                    param.coinsCredits = 200;
                    param.creditsEarnablePerMatch = 2000;
                    param.maxCreditsEarnableTeam1 = param.creditsEarnablePerMatch;
                    param.maxCreditsEarnableTeam2 = param.creditsEarnablePerMatch;
                    param.creditsTeam1 = 2000;
                    param.creditsTeam2 = 2000;
                    throw new Exception();
                }
            } else if (gameType == GameTypeEnum.Demo) {
                // Demo
                param.isComputerPlayer1 = true;
                param.isComputerPlayer2 = true;
                param.legDuration = 0x14;
                param.team1 = teams[14];
                param.team2 = teams[13];
                param.team1.sub_903E_CopyAttributesFromGroups(attributesTeam1);
                param.team2.sub_903E_CopyAttributesFromGroups(attributesTeam2);
            } else {
                // Any other game type throws here, so no Match is built.
                throw new Exception();
            }

            // The Match is created last, from the fully populated parameters.
            _match = new Match(param);
        }

        /// <summary>
        /// Calls Init on the player-2 team first, then on each of the 16 league teams in index
        /// order.
        /// </summary>
        private void sub_B5BA_InitTeams(Team teamPlayer2, Team[] teams) {
            // m_00001243_Team
            teamPlayer2.Init();
            foreach (Team team in teams) {
                team.Init();
            }
        }

        private void InitAllAttributesWithValue(Attributes[] attributesList, int value) {
            // The loop count is fixed at 12, the size of the per-team attribute arrays. A shorter
            // array throws IndexOutOfRangeException, and entries past index 11 in a longer one are
            // left unchanged.
            for (int i = 0; i < 12; i++) {
                Attributes attributes = attributesList[i];
                attributes._agr = value;
                attributes._att = value;
                attributes._def = value;
                attributes._spd = value;
                attributes._thr = value;
                attributes._pow = value;
                attributes._sta = value;
                attributes._int = value;
            }
        }

        /// <summary>
        /// Advances the match by one step and passes on whatever Iterate returns.
        /// </summary>
        public bool Update() {
            return _match.Iterate();
        }

        /// <summary>
        /// Exposes the bitmap held by the current match.
        /// </summary>
        public Bitmap Screen { get { return _match.Screen; } }

        public static int AtariRamToDisk(int ramOffset) {
            // Atari RAM offsets map onto the disk image by a fixed shift of 316928 - 1024 =
            // 315904. For example, RAM 0x63D4 (25556) maps to disk 341460.
            return ramOffset - 1024 + 316928;
        }

        public static int AtariDiskToRam(int diskOffset) {
            // The exact inverse of AtariRamToDisk, so converting an offset one way and then back
            // returns the original value.
            return diskOffset - 316928 + 1024;
        }

        // Helper variables
        public static System.Drawing.Font Font = new System.Drawing.Font(System.Drawing.FontFamily.GenericSansSerif, 9, System.Drawing.GraphicsUnit.Pixel);
        /// <summary>
        /// A static switch shared by all Game instances; when true, the constructor uses fixed
        /// random seeds.
        /// </summary>
        public static bool _debug = false;
        /// <summary>
        /// The resource arrays are loaded once by static initializers. Each property returns that
        /// same array instance, so a change made through one caller is seen by every reader.
        /// </summary>
        public static byte[] _bytesAtariDisk = Resource.Atari_Disk;
        public static byte[] AtariDisk {
            get {
                return _bytesAtariDisk;
            }
        }
        public static byte[] _bytesAtariIntro = Resource.Atari_Intro;
        public static byte[] AtariIntro {
            get {
                return _bytesAtariIntro;
            }
        }
        public static byte[] _bytesAmigaDisk = Resource.Amiga_Disk;
        public static byte[] AmigaDisk {
            get {
                return _bytesAmigaDisk;
            }
        }
        public static byte[] _bytesAmigaMatch = Resource.Amiga_Match;
        public static byte[] AmigaMatch {
            get {
                return _bytesAmigaMatch;
            }
        }
        public static byte[] _bytesAmigaIntro = Resource.Amiga_Intro;
        public static byte[] AmigaIntro {
            get {
                return _bytesAmigaIntro;
            }
        }
        /// <summary>
        /// This default generator is used until the first Game constructor replaces it with a
        /// seeded one.
        /// </summary>
        public static MyRandom myRandom = new MyRandom();
        // Model
        public Match _match;
    }
}
