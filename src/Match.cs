/*
 * Simulates one match and renders it into a 320x200 screen bitmap: the constructor builds all
 * state from a MatchParam, and each Iterate call advances one frame and reports whether the match
 * has finished. Update runs a fixed sequence of steps: the launch and deck sequence while the
 * clock is paused, then ball physics and field hazards, medic animation, entity thinking, the goal
 * check and movement, and finally camera scrolling and drawing of the field, sprites and status
 * bar. Eight match flags share one BitVector32, and the clock-paused flag gates most gameplay
 * steps. Scores, leg timing and side switching are kept here. Direction, velocity, opcode and name
 * tables are read from the disk data at fixed addresses through ExtensionByte.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Drawing.Imaging;

namespace Speedball2
{
    public class Match
    {
        public const int SpeedMaxForVelocity4 = 140;
        public const int SpeedMaxForVelocity5 = 170;
        public const int SpeedMaxForVelocity6 = 200;
        /// <summary>
        /// Eight match flags packed into one BitVector32. Each _bitN field holds the mask the
        /// constructor creates for it, and the BitN properties read and write through those masks,
        /// so the masks must exist before any property is touched.
        /// </summary>
        private BitVector32 _flags;
        private int _bit0_isComputerPlayer1;
        private int _bit1_isComputerPlayer2;
        private int _bit2_isBallInScoreMultiplier;
        private int _bit3_isPlayerInjured;
        private int _bit4_isFastForward;
        private int _bit5_isLauncherAnimStarted;
        private int _bit6_exitMatch;
        private int _bit7_isClockPaused;
        public int _creditsEarnedTeam1;
        public int _creditsEarnedTeam2;
        public int _maxCreditsEarnableTeam1;
        public int _maxCreditsEarnableTeam2;
        public int _coinsCredits;
        private int _scoreTeam1;
        private int _scoreTeam2;
        /// <summary>
        /// Toggled by every SwitchSide call. CheckGoal and CheckGoalDoor invert which goal credits
        /// which team while it is set.
        /// </summary>
        private bool _reverseSide;
        /// <summary>
        /// Incremented once per running game second by IncrementTimeInPossession, depending on
        /// which half the ball is in.
        /// </summary>
        private int _timeInOpponentsHalfTeam1;
        private int _timeInOpponentsHalfTeam2;
        /// <summary>
        /// Grow with the score only while the ball is visible. CheckGoal hides the ball before
        /// adding goal points, so a goal's points reach the score but not these totals.
        /// </summary>
        private int _bonusPointsTeam1;
        private int _bonusPointsTeam2;
        private ScoreMultipliers _scoreMultipliers;
        private Electrobounces _electrobounces;
        private BounceDomes _bounceDomes;
        private Stars _stars;
        /// <summary>
        /// _field holds the whole pitch. _screen is the 320x200 output, and _g draws into it, with
        /// clipping switched by SetClipHeight.
        /// </summary>
        private Bitmap _field;
        private Bitmap _screen;
        private Graphics _g;
        /// <summary>
        /// Rows above 184 show the pitch and rows below show the status bar. Clipping to this
        /// height keeps sprites out of the bar.
        /// </summary>
        private int _viewHeight;
        /// <summary>
        /// Top-left of the view in field coordinates. CenterScreenOnEntity keeps X within 0..320
        /// and Y within 0..968.
        /// </summary>
        private Point _scrollXY;
        /// <summary>
        /// Starts at 0 for normal games, 1 for Demo and 3 for Practice, and goes up by one each
        /// time the leg timer runs out. At 2 the match is over. A Demo therefore ends after one
        /// leg. Practice goes from 3 to 4 and beyond, which never equals 2, so Iterate never
        /// reports it finished.
        /// </summary>
        private int _leg;
        private GameTypeEnum _gameType;
        /// <summary>
        /// Each entity is built from its own record in the disk data, found through
        /// Game.AtariRamToDisk.
        /// </summary>
        private Entity _entityItemCoins1 = new Entity(Game.AtariDisk, Game.AtariRamToDisk(18570));
        private Entity _entityItemCoins2 = new Entity(Game.AtariDisk, Game.AtariRamToDisk(18610));
        private Entity _entityItemCoins3 = new Entity(Game.AtariDisk, Game.AtariRamToDisk(18650));
        private Entity _entityItemCoins4 = new Entity(Game.AtariDisk, Game.AtariRamToDisk(18690));
        private Entity _entityItemToken1 = new Entity(Game.AtariDisk, Game.AtariRamToDisk(18730));
        private Entity _entityItemToken2 = new Entity(Game.AtariDisk, Game.AtariRamToDisk(18770));
        private Entity _entityItemEquipment = new Entity(Game.AtariDisk, Game.AtariRamToDisk(18810));
        private Entity _entityBall = new Entity(Game.AtariDisk, Game.AtariRamToDisk(18450));
        private Entity _entityBallHighLauncher = new Entity(Game.AtariDisk, Game.AtariRamToDisk(18530));
        private Entity _entityTerrainCenter = new Entity(Game.AtariDisk, Game.AtariRamToDisk(21510));
        private Entity _entityDeck = new Entity(Game.AtariDisk, Game.AtariRamToDisk(18490));
        private Entity _entityGoalIndicatorLeft = new Entity(Game.AtariDisk, Game.AtariRamToDisk(18850));
        private Entity _entityGoalIndicatorRight = new Entity(Game.AtariDisk, Game.AtariRamToDisk(18890));
        private Entity _entityPlayerIndicatorTeam1 = new Entity(Game.AtariDisk, Game.AtariRamToDisk(18930));
        private Entity _entityPlayerIndicatorTeam2 = new Entity(Game.AtariDisk, Game.AtariRamToDisk(18970));
        private Entity _entityMedic1 = new Entity(Game.AtariDisk, Game.AtariRamToDisk(21430));
        private Entity _entityMedic2 = new Entity(Game.AtariDisk, Game.AtariRamToDisk(21470));
        private Entity _entityStatusLed = new Entity(Game.AtariDisk, Game.AtariRamToDisk(19010));

        /// <summary>
        /// Chooses what DrawMain overlays on the view while the clock is paused.
        /// </summary>
        private TextPanel _textPanel;
        /// <summary>
        /// Null while the ball is loose, a player while the ball is carried, and
        /// _entityTerrainCenter while the match waits to relaunch the ball.
        /// </summary>
        private Entity _entityHoldingBall;
        /// <summary>
        /// Leg length in game seconds, copied into _legRemainingTime at the start of every leg.
        /// </summary>
        private int _legDuration;
        private int _legRemainingTime;
        /// <summary>
        /// Counts down from 50 by _timeSpeed each frame. With _timeSpeed at 2, one game second
        /// lasts 25 frames.
        /// </summary>
        private int _remainingTimeInTheSecond;
        private int _timeSpeed;
        private Player[] _playersTeam1;
        private Player[] _playersTeam2;
        public Attributes[] _personAttributesTeam1;
        public Attributes[] _personAttributesTeam2;
        public Attributes _personAttributesTemp;
        public Attributes[] _personAttributesMarket;
        public Person[] _personsTeam1;
        public Person[] _personsTeam2;
        public Person _personTemp;
        public Team _team1;
        public Team _team2;
        /// <summary>
        /// The team member nearest the ball, except when that player already holds the ball, who
        /// keeps it.
        /// </summary>
        private Player _playerHavingInputTeam1;
        private Player _playerHavingInputTeam2;
        /// <summary>
        /// The player whose position LEDs are currently lit. DrawStatusLeds redraws the LEDs only
        /// when this differs from the input player.
        /// </summary>
        private Player _playerHavingLedsTeam1;
        private Player _playerHavingLedsTeam2;
        private Player _playerThrower;
        private int _ballSpeed;
        public DirBits _dirBitsA;
        public DirBits _dirBitsB;
        public Input _input1;
        public Input _input2;
        /// <summary>
        /// The two durations take turns as flashing phases. HandleTime reloads _flashingTimer from
        /// B once it drops below zero and then swaps A and B. With 6 and 2 the phases last 7 and 3
        /// frames alternately.
        /// </summary>
        private int _flashingDurationA;
        private int _flashingDurationB;
        private int _flashingTimer;
        public Token _token;
        public int _tackleDefMalusTackling;
        public int _tackleDefMalusJumping;
        /// <summary>
        /// Sized for nine players per team plus both medics. The array is re-sorted by Y every
        /// drawn frame and keeps its order between frames.
        /// </summary>
        private Entity[] _orderedEntities;
        public Player _playerInjured;
        // Where the medics walk to; medic 1's X is relative to the injured player.
        public Point _medic1TargetXY;
        public Point _medic2TargetXY;
        /// <summary>
        /// -1 when no medic sequence is running. Values 0 to 3 select the medic step that AnimMedic
        /// runs.
        /// </summary>
        public int _injuryState;
        public int _equipmentOnFloorSpriteIndex;
        public int _equipmentNbPickupRemaining;
        public int _electrobouncedBallRemainingHits;
        /// <summary>
        /// Counts Iterate calls. The count is drawn on screen when Game._debug is set.
        /// </summary>
        public int _frame = 0;
        /// <summary>
        /// Set by CheckGoal. Nothing in this class clears it.
        /// </summary>
        public bool goal = false;

        public Match(MatchParam matchParam)
        {
            matchParam.Check();
            // Set first, so Match.Instance already returns this match while the rest of the
            // constructor runs.
            _instance = this;
            Size matchSizeTotal = new Size(320, 200);
            _screen = new Bitmap(matchSizeTotal.Width, matchSizeTotal.Height);
            _g = Graphics.FromImage(_screen);
            _input1 = new Input();
            _input2 = new Input();
            _flashingDurationA = 6;
            _flashingDurationB = 2;
            _flashingTimer = _flashingDurationA;
            _timeSpeed = 2;
            _field = Field.Build();
            _token = new Token();
            _tackleDefMalusTackling = 0x10;
            _tackleDefMalusJumping = 0x20;
            _maxCreditsEarnableTeam1 = matchParam.maxCreditsEarnableTeam1;
            _maxCreditsEarnableTeam2 = matchParam.maxCreditsEarnableTeam2;
            _coinsCredits = matchParam.coinsCredits;
            _equipmentOnFloorSpriteIndex = 0;
            _equipmentNbPickupRemaining = 0;
            _team1 = matchParam.team1;
            _team2 = matchParam.team2;
            _medic1TargetXY = Point.Empty;
            _medic2TargetXY = Point.Empty;
            _injuryState = -1;
            _electrobouncedBallRemainingHits = 0;
            _gameType = matchParam.gameType;
            _legDuration = matchParam.legDuration;
            _playersTeam1 = matchParam.playersTeam1;
            _playersTeam2 = matchParam.playersTeam2;
            Player.InitPresentationXY(this);
            _personAttributesTeam1 = matchParam.attributesTeam1;
            _personAttributesTeam2 = matchParam.attributesTeam2;
            _personAttributesTemp = matchParam.attributesTemp;
            _personAttributesMarket = matchParam.attributesMarket;
            _personsTeam1 = matchParam.personsTeam1;
            _personsTeam2 = matchParam.personsTeam2;
            _personTemp = matchParam.personTemp;
            // Because flag is 0, the eight assignments below clear every flag. Each mask is
            // created from the previous one, which gives the bits 1, 2, 4 and so on up to 128.
            int flag = 0;
            _bit0_isComputerPlayer1 = BitVector32.CreateMask();
            _bit1_isComputerPlayer2 = BitVector32.CreateMask(_bit0_isComputerPlayer1);
            _bit2_isBallInScoreMultiplier = BitVector32.CreateMask(_bit1_isComputerPlayer2);
            _bit3_isPlayerInjured = BitVector32.CreateMask(_bit2_isBallInScoreMultiplier);
            _bit4_isFastForward = BitVector32.CreateMask(_bit3_isPlayerInjured);
            _bit5_isLauncherAnimStarted = BitVector32.CreateMask(_bit4_isFastForward);
            _bit6_exitMatch = BitVector32.CreateMask(_bit5_isLauncherAnimStarted);
            _bit7_isClockPaused = BitVector32.CreateMask(_bit6_exitMatch);
            _flags[_bit0_isComputerPlayer1] = ((flag & (1 << 0)) == (1 << 0));
            _flags[_bit1_isComputerPlayer2] = ((flag & (1 << 1)) == (1 << 1));
            _flags[_bit2_isBallInScoreMultiplier] = ((flag & (1 << 2)) == (1 << 2));
            _flags[_bit3_isPlayerInjured] = ((flag & (1 << 3)) == (1 << 3));
            _flags[_bit4_isFastForward] = ((flag & (1 << 4)) == (1 << 4));
            _flags[_bit5_isLauncherAnimStarted] = ((flag & (1 << 5)) == (1 << 5));
            _flags[_bit6_exitMatch] = ((flag & (1 << 6)) == (1 << 6));
            _flags[_bit7_isClockPaused] = ((flag & (1 << 7)) == (1 << 7));
            // The computer-player flags are applied after the clearing pass so that they are not
            // overwritten.
            Bit0_IsComputerPlayer1 = matchParam.isComputerPlayer1;
            Bit1_IsComputerPlayer2 = matchParam.isComputerPlayer2;
            _creditsEarnedTeam1 = matchParam.minCreditsEarnable;
            _creditsEarnedTeam2 = matchParam.minCreditsEarnable;
            _viewHeight = 184;
            // The view starts centred on the field, with the view height rather than the screen
            // height used for Y.
            _scrollXY = new Point((_field.Width - _screen.Width) / 2, (_field.Height - _viewHeight) / 2);
            if (_gameType == GameTypeEnum.Practice) _leg = 3; else if (_gameType == GameTypeEnum.Demo) _leg = 1; else _leg = 0;
            // The clock starts paused, so the first frames run the launch sequence in
            // HandleAnimGoalToInitLaunch and HandleDeck.
            Bit7_IsClockPaused = true;
            _textPanel = new TextPanel();
            _textPanel._text = TextEnum.VS;
            _entityItemCoins1.InitItemCoins();
            _entityItemCoins2.InitItemCoins();
            // Coins 2 to 4 copy coin 1's timer after their own init, so all four coins run in
            // step.
            _entityItemCoins2._timer = _entityItemCoins1._timer;
            _entityItemCoins3.InitItemCoins();
            _entityItemCoins3._timer = _entityItemCoins1._timer;
            _entityItemCoins4.InitItemCoins();
            _entityItemCoins4._timer = _entityItemCoins1._timer;
            _token.Dispose(this);
            _entityItemToken1.InitItemToken(_gameType);
            _entityItemToken2.InitItemToken(_gameType);
            _entityItemEquipment.InitItemEquipment(this);
            _scoreTeam1 = 0;
            _scoreTeam2 = 0;
            _reverseSide = false;
            _timeInOpponentsHalfTeam1 = 0;
            _timeInOpponentsHalfTeam2 = 0;
            _bonusPointsTeam1 = 0;
            _bonusPointsTeam2 = 0;
            _stars = new Stars();
            _scoreMultipliers = new ScoreMultipliers();
            _electrobounces = new Electrobounces();
            _bounceDomes = new BounceDomes();
            _legRemainingTime = _legDuration;
            _remainingTimeInTheSecond = 50;
            // A nonzero initial direction starts the match with sides switched. This also sets
            // _reverseSide until the next switch.
            if (matchParam.initialDirTeam1 != 0) SwitchSide();
            int count = 0;
            // The array is filled in order: team 1, then team 2, then both medics.
            _orderedEntities = new Entity[20];
            foreach (Player player in _playersTeam1) _orderedEntities[count++] = player;
            foreach (Player player in _playersTeam2) _orderedEntities[count++] = player;
            _orderedEntities[count++] = _entityMedic1;
            _orderedEntities[count++] = _entityMedic2;
            // The ninth player of each team (index 8) gets input first, before any distance has
            // been measured.
            _playerHavingInputTeam1 = _playersTeam1[8];
            _playerHavingInputTeam2 = _playersTeam2[8];
            // Catches, saves and bounces all read the last thrower. Until the first throw, a ball
            // knocked loose counts as thrown by team 1's first player with input.
            _playerThrower = _playerHavingInputTeam1;
            _playerHavingLedsTeam1 = null;
            _playerHavingLedsTeam2 = null;
            _playerInjured = null;
            InitPlayersAttributesAndStats(_playersTeam1);
            InitPlayersAttributesAndStats(_playersTeam2);
            DrawStatusBackground();
            DrawStatusScores();
            InitPlayersZoneCenterXY(_playersTeam1);
            InitPlayersZoneCenterXY(_playersTeam2);
            // One full frame is drawn here, so Screen already holds a picture before the first
            // Iterate.
            DrawTerrainWallsAndBackground();
            DrawSprites();
            _entityHoldingBall = null;
        }

        /// <summary>
        /// Paints both teams' tactic layouts onto _field itself and writes the result to a PNG
        /// file. Because the marks are on _field, they appear in every later frame.
        /// </summary>
        private void DrawZones()
        {
            Graphics g = Graphics.FromImage(_field);
            DrawTeamTactic(g, _playersTeam2, Pens.Red, SpriteManager.GetBank(BankEnum.PlayersSpr)[4], true);
            DrawTeamTactic(g, _playersTeam1, Pens.Blue, SpriteManager.GetBank(BankEnum.PlayersSprBlue)[0], false);
            _field.Save("toto.png", ImageFormat.Png);
        }
        /// <summary>
        /// Builds nine names of 10 bytes each from the disk data, cast byte by byte to characters
        /// and trimmed, and indexes them by player index. playerOnly skips the zone rectangles,
        /// arrows and names and leaves only the sprites.
        /// </summary>
        private void DrawTeamTactic(Graphics g, Player[] players, Pen pen, Bitmap b, bool playerOnly)
        {
            string[] strings = new string[9];
            for (int i = 0; i < 9; i++)
            {
                strings[i] = "";
                for (int j = 0; j < 10; j++) strings[i] = strings[i].Insert(strings[i].Length, ((char)ExtensionByte.ReadByte(Game.AtariDisk, Game.AtariRamToDisk(0xFA2 + i * 10 + j))).ToString());
                strings[i] = strings[i].Trim();
            }
            // Each rectangle is inset from the zone. For example, a zone from X 100 to 200 is
            // drawn from 101 with width 200 - 1 - 100 - 2 = 97.
            if (!playerOnly) foreach (Player player in players) g.DrawRectangle(Pens.Red, player._zoneXY1.X + 1, player._zoneXY1.Y + 1, player._zoneXY2.X - 1 - player._zoneXY1.X - 2, player._zoneXY2.Y - 1 - player._zoneXY1.Y - 2);
            if (!playerOnly) foreach (Player player in players) g.DrawArrowOutlinedSolid(pen, player._launchXY.X, player._launchXY.Y, player._zoneCenterXY.X, player._zoneCenterXY.Y);
            foreach (Player player in players) g.DrawImage(b, player._launchXY.X - 16, player._launchXY.Y - 16, 0.5f);
            foreach (Player player in players) g.DrawImage(b, player._zoneCenterXY.X - 16, player._zoneCenterXY.Y - 16);
            if (!playerOnly) foreach (Player player in players) g.DrawStringOutlinedCentered(strings[player._index], Game.Font, Brushes.White, Brushes.Black, player._zoneCenterXY.X, player._zoneCenterXY.Y);
        }
        private void InitPlayersAttributesAndStats(Player[] players)
        {
            foreach (Player player in players) player.InitAttributesAndStats(this);
        }
        private void InitPlayersZoneCenterXY(Player[] players)
        {
            foreach (Player player in players) player.InitZoneCenterXY();
        }

        /// <summary>
        /// Returns true once the match is over. That requires leg 2, the camera at Y 484, no
        /// launcher animation running, and every team 1 player on his presentation slot facing his
        /// initial direction. Outside Practice, every team 2 player must be in place as well.
        /// </summary>
        public bool Iterate()
        {
            _frame++;
            Update();
            bool isOver = false;
            if (_leg == 2)
            {
                if (_scrollXY.Y == 484)
                {
                    if (!Bit5_IsLauncherAnimStarted)
                    {
                        bool allOnSpot = true;
                        int firstSlot = 0;
                        // The team whose first player has a nonzero initial direction uses
                        // presentation slots 9 to 17 and the other team uses 0 to 8, so the two
                        // teams never share slots.
                        if (_playersTeam1[0]._attributes._initialDir != 0) firstSlot = 9;
                        foreach (Player player in _playersTeam1)
                        {
                            if (player._terrainXY != Player.GetPresentationXY(firstSlot + player._index))//whole team
                            {
                                allOnSpot = false;
                                break;
                            }
                            if (player._dir != player._attributes._initialDir)
                            {
                                allOnSpot = false;
                                break;
                            }
                        }
                        if (allOnSpot)
                        {
                            if (_gameType != GameTypeEnum.Practice)
                            {
                                firstSlot = 0;
                                if (_playersTeam1[0]._attributes._initialDir == 0) firstSlot = 9;
                                foreach (Player player in _playersTeam2)
                                {
                                    if (player._terrainXY != Player.GetPresentationXY(firstSlot + player._index))
                                    {
                                        allOnSpot = false;
                                        break;
                                    }
                                    if (player._dir != player._attributes._initialDir)
                                    {
                                        allOnSpot = false;
                                        break;
                                    }
                                }
                                if (allOnSpot) isOver = true;
                            }
                            else
                            {
                                isOver = true;
                            }
                        }
                    }
                }
            }
            // The frame number is drawn after Update, so it sits on top of the finished frame.
            if (Game._debug) _g.DrawStringOutlined(_frame.ToString(), Game.Font, Brushes.White, Brushes.Black, 0, 0);
            return isOver;
        }

        /// <summary>
        /// Dumps the random generator and saves the screen. With an empty list it dumps all players
        /// instead of the given entities.
        /// </summary>
        public void DumpState(List<Entity> entities)
        {
            Game.myRandom.Dump();
            SaveScreen();
            if (entities.Count > 0)
            {
                foreach (Entity entity in entities)
                {
                    if (entity is Player) entity.GetPlayer.Dump(); else entity.Dump();
                    Console.WriteLine();
                }
            }
            else Player.DumpAllPlayers();
        }
        private void SaveScreen()
        {
            _screen.Save("screen.png", ImageFormat.Png);
        }

        private void Update()
        {
            // While the clock is paused, the goal-to-launch wait and the deck animation drive the
            // relaunch of the ball.
            if (Bit7_IsClockPaused)
            {
                HandleAnimGoalToInitLaunch();
                HandleDeck();
            }
            // Physics, hazards and input selection run only while the ball is visible, which means
            // not between a goal and its relaunch.
            if (!_entityBall.Bit7_IsInvisible)
            {
                _entityBall.UpdateBallVelocity(this);
                _scoreMultipliers.CheckEnter(this);
                _scoreMultipliers.UpdateInside(this);
                _stars.CheckHit(this);
                WarpGateCheckEnter();
                _bounceDomes.CheckHit(this);
                _electrobounces.CheckHit(this);
                UpdateDistanceBallToPlayers();
                SetPlayersHavingInput();
            }
            AnimMedic();//medic
            CalcDistanceBetweenOnscreenPlayers();
            EntitiesThink();
            CheckGoal();
            MoveBallPlayersMedicsHandleWallsAndBounce();
            // The indicators follow each team's input player. The sprite changes when that player
            // holds the ball, by his position: _pos 2 on team 1 gives sprite 0x1C + 2 = 0x1E.
            if (!Bit7_IsClockPaused)
            {
                _entityPlayerIndicatorTeam1._terrainXY.X = _playerHavingInputTeam1._terrainXY.X;
                _entityPlayerIndicatorTeam1._terrainXY.Y = _playerHavingInputTeam1._terrainXY.Y + _playerHavingInputTeam1._originXY.Y;
                _entityPlayerIndicatorTeam1._spriteIndex = 0x21;
                if (_entityHoldingBall == _playerHavingInputTeam1) _entityPlayerIndicatorTeam1._spriteIndex = 0x1C + _playerHavingInputTeam1._attributes._pos;

                _entityPlayerIndicatorTeam2._terrainXY.X = _playerHavingInputTeam2._terrainXY.X;
                _entityPlayerIndicatorTeam2._terrainXY.Y = _playerHavingInputTeam2._terrainXY.Y + _playerHavingInputTeam2._originXY.Y;
                _entityPlayerIndicatorTeam2._spriteIndex = 0x1B;
                if (_entityHoldingBall == _playerHavingInputTeam2) _entityPlayerIndicatorTeam2._spriteIndex = 0x16 + _playerHavingInputTeam2._attributes._pos;
            }
            // A carried ball takes its holder's position and velocity plus a sprite-dependent hand
            // offset minus 8, and 4 less again for ball sprite 0. For example, an origin of (0,20)
            // and deltas of (3,-5) give an offset of (-5,7). The camera then follows the holder
            // instead of the ball.
            Entity entityCurrent = _entityBall;
            if (_entityHoldingBall != null)
            {
                if (!Bit7_IsClockPaused)
                {
                    _entityBall._terrainXY = _entityHoldingBall._terrainXY;
                    _entityBall._velocityXY = _entityHoldingBall._velocityXY;
                    Point pointDeltasXY = Player.GetBallDeltasXY(_entityHoldingBall._spriteIndex);
                    int deltaX = _entityHoldingBall._originXY.X + pointDeltasXY.X - 8;
                    int deltaY = _entityHoldingBall._originXY.Y + pointDeltasXY.Y - 8;
                    if (_entityBall._spriteIndex == 0)
                    {
                        deltaX -= 4;
                        deltaY -= 4;
                    }
                    _entityBall._terrainXY.X += deltaX;
                    _entityBall._terrainXY.Y += deltaY;
                }
                entityCurrent = _entityHoldingBall;
            }
            CenterScreenOnEntity(entityCurrent);
            DrawStatusLeds();
            DrawMain();
        }

        /// <summary>
        /// Runs the medic state machine while medic 1 is visible. A step that finishes advances
        /// _injuryState and calls the next step at once in the same frame. Any state outside 0 to 3
        /// throws.
        /// </summary>
        private void AnimMedic()
        {
            if (_entityMedic1.Bit7_IsInvisible) return;
            if (_injuryState == 0) AnimMedic_Step0_Coming(_playerInjured);
            else if (_injuryState == 1) AnimMedic_Step1_FirstArrived(_playerInjured);
            else if (_injuryState == 2) AnimMedic_Step2_FirstPickup(_playerInjured);
            else if (_injuryState == 3) AnimMedic_Step3_SecondPickup(_playerInjured);
            else throw new Exception();
        }
        /// <summary>
        /// Medic 2 walks to its target. Medic 1 walks to its target X offset by the injured
        /// player's X, and stands still when it has no direction to go. When medic 2 arrives, both
        /// targets move to the player's row, and a player at X 320 or less gets medic 1 at -26 with
        /// medic 2 shifted 4 left, or else +26 and 4 right.
        /// </summary>
        private void AnimMedic_Step0_Coming(Player playerInjured)
        {
            Entity entity = _entityMedic2;
            DirBits dirBitsToTargetSimple = entity.GetDirBitsToTargetSimple(_medic2TargetXY);
            if (dirBitsToTargetSimple.HasDirection)
            {
                entity._dir = Entity.GetDirFromDirBits(dirBitsToTargetSimple);
                entity.sub_F5A8_SetOpcodesAndVelocityFromDir(0x6066, 2);
                entity._opcodeIndex = 0;
                entity = _entityMedic1;
                Point xy = _medic1TargetXY;
                xy.X += playerInjured._terrainXY.X;
                dirBitsToTargetSimple = entity.GetDirBitsToTargetSimple(xy);
                int dir = Entity.GetDirFromDirBits(dirBitsToTargetSimple);
                if (dir < 0) entity._velocityXY = Point.Empty;
                else
                {
                    entity._dir = dir;
                    entity.sub_F5A8_SetOpcodesAndVelocityFromDir(0x6066, 2);
                    entity._opcodeIndex = 0;
                }
            }
            else
            {
                _medic2TargetXY.Y = playerInjured._terrainXY.Y;
                if (playerInjured._terrainXY.X <= 320)
                {
                    _medic1TargetXY.X = -26;
                    _medic2TargetXY.X -= 4;
                }
                else
                {
                    _medic1TargetXY.X = 26;
                    _medic2TargetXY.X += 4;
                }
                _injuryState++;
                AnimMedic_Step1_FirstArrived(playerInjured);
            }
        }
        /// <summary>
        /// The same walk as step 0. On arrival the Injured text is shown, with the injured player's
        /// 10-byte name copied into text bytes 2 to 11. The player and medic 2 are then set moving
        /// at 2 per frame, rightward toward X 592 from the left half or leftward toward X 48 from
        /// the right half.
        /// </summary>
        private void AnimMedic_Step1_FirstArrived(Player playerInjured)
        {
            Entity entity = _entityMedic2;
            DirBits dirBitsToTargetSimple = entity.GetDirBitsToTargetSimple(_medic2TargetXY);
            if (dirBitsToTargetSimple.HasDirection)
            {
                entity._dir = Entity.GetDirFromDirBits(dirBitsToTargetSimple);
                entity.sub_F5A8_SetOpcodesAndVelocityFromDir(0x6066, 2);
                entity = _entityMedic1;
                Point xy = _medic1TargetXY;
                xy.X += playerInjured._terrainXY.X;
                dirBitsToTargetSimple = entity.GetDirBitsToTargetSimple(xy);
                int dir = Entity.GetDirFromDirBits(dirBitsToTargetSimple);
                if (dir < 0) entity._velocityXY = Point.Empty;
                else
                {
                    entity._dir = dir;
                    entity.sub_F5A8_SetOpcodesAndVelocityFromDir(0x6066, 2);
                    entity._opcodeIndex = 0;
                }
            }
            else
            {
                _textPanel._text = TextEnum.Injured;
                _textPanel._timer = 0;
                Text text = TextPanel.GetText(TextEnum.Injured);
                for (int i = 0; i < 10; i++) text.Bytes[2 + i] = (byte)ExtensionByte.ReadByte(Game.AtariDisk, Game.AtariRamToDisk(0xFA2 + playerInjured._index * 10 + i));
                _entityMedic2._velocityXY.Y = 0;
                _medic1TargetXY.Y = _medic2TargetXY.Y;
                if (playerInjured._terrainXY.X <= 320)
                {
                    playerInjured._velocityXY.X = 2;
                    _entityMedic2._velocityXY.X = 2;
                    _entityMedic2._pOpcodes = 0x5DAA;
                    _medic2TargetXY.X = 592;
                }
                else
                {
                    _entityMedic2._velocityXY.X = -2;
                    playerInjured._velocityXY.X = -2;
                    _entityMedic2._pOpcodes = 0x5DA6;
                    _medic2TargetXY.X = 48;
                }
                _injuryState++;
                AnimMedic_Step2_FirstPickup(playerInjured);
            }
        }
        /// <summary>
        /// Only medic 1's Y is compared with its target, so it keeps walking until it reaches the
        /// player's row. A missing direction falls back to 0. On arrival the player and both medics
        /// switch to carrying opcodes, which are chosen by the way medic 2 is heading.
        /// </summary>
        private void AnimMedic_Step2_FirstPickup(Player playerInjured)
        {
            Entity entity = _entityMedic1;
            Point xy = _medic1TargetXY;
            xy.X += playerInjured._terrainXY.X;
            DirBits dirBitsToTargetSimple = entity.GetDirBitsToTargetSimple(xy);
            if (xy.Y != entity._terrainXY.Y)
            {
                int dir = Entity.GetDirFromDirBits(dirBitsToTargetSimple);
                if (dir < 0) dir = 0;
                entity._dir = dir;
                entity.sub_F5A8_SetOpcodesAndVelocityFromDir(0x6066, 2);
            }
            else
            {
                playerInjured._pOpcodes = 0x5B76;
                if (_entityMedic2._pOpcodes == 0x5DA6)
                {
                    _entityMedic1._pOpcodes = 0x5DB6;
                    _entityMedic2._pOpcodes = 0x5DAE;
                }
                else
                {
                    _entityMedic1._pOpcodes = 0x5DAE;
                    _entityMedic2._pOpcodes = 0x5DB6;
                }
                _injuryState++;
                AnimMedic_Step3_SecondPickup(playerInjured);
            }
        }
        /// <summary>
        /// Medic 1 copies medic 2's velocity, so the pair moves together. The step returns while
        /// medic 1's X + 16 lies within scroll X .. scroll X + 352. Once the pair is off view, the
        /// player is substituted and re-initialised with his substitution count kept plus one. He
        /// is then placed at X 48 or 592, 32 rows from the centre line on his own side.
        /// </summary>
        private void AnimMedic_Step3_SecondPickup(Player playerInjured)
        {
            _entityMedic1._velocityXY = _entityMedic2._velocityXY;
            if (_entityMedic1._terrainXY.X + 16 >= _scrollXY.X && _entityMedic1._terrainXY.X + 16 - 352 <= _scrollXY.X) return;
            Bit3_IsPlayerInjured = false;
            SubstitutePlayer(playerInjured);
            _textPanel._text = TextEnum.VS;
            // InitAttributesAndStats resets the player's stats, so the substitution count is saved
            // first and restored with one added.
            int nbSubstitution = playerInjured._substitutions;
            playerInjured.InitAttributesAndStats(this);
            playerInjured._substitutions = nbSubstitution + 1;
            playerInjured._timer = 0x19;
            playerInjured._targetXY = new Point(320, 576);
            playerInjured.Bit0_IsBusy = false;
            playerInjured._terrainXY.Y = 576;
            if (playerInjured._terrainXY.X <= 320) playerInjured._terrainXY.X = 48; else playerInjured._terrainXY.X = 592;
            if (playerInjured._attributes._initialDir == 0) playerInjured._terrainXY.Y += 32; else playerInjured._terrainXY.Y -= 32;
            playerInjured.sub_EB7A(this);
            _playerInjured = null;
            _entityTerrainCenter.Bit0_IsBusy = false;
            _entityMedic1.Bit7_IsInvisible = true;
            _entityMedic2.Bit7_IsInvisible = true;
            DrawStatusScores();
        }

        /// <summary>
        /// Writes the injured player's current attributes back to his person record. It then
        /// rotates the team's bench through _personTemp: person, S9, S10, S11 becomes S9, S10, S11,
        /// person. The first substitute takes the field and the injured person goes to slot 11.
        /// </summary>
        private void SubstitutePlayer(Player playerInjured)
        {
            Attributes personAttributes = playerInjured.GetPersonAttributes(this);
            personAttributes._agr = playerInjured._attributes._agr;
            personAttributes._att = playerInjured._attributes._att;
            personAttributes._def = playerInjured._attributes._def;
            personAttributes._spd = playerInjured._attributes._spd;
            personAttributes._thr = playerInjured._attributes._thr;
            personAttributes._pow = playerInjured._attributes._pow;
            personAttributes._sta = playerInjured._attributes._sta;
            personAttributes._int = playerInjured._attributes._int;
            Person person;
            Person[] bank;
            // Players with Bit3_IsTeam1_IsElectrobounced set are handled as team 1 here and in
            // CheckGoal.
            if (playerInjured.Bit3_IsTeam1_IsElectrobounced)
            {
                person = _personsTeam1[playerInjured._index];
                bank = _personsTeam1;
            }
            else
            {
                person = _personsTeam2[playerInjured._index];
                bank = _personsTeam2;
            }
            person.GetPersonAttributes(this).DoMultipleOf10();
            person.CopySubstituteTo(this, _personTemp);
            bank[9].CopySubstituteTo(this, person);
            bank[10].CopySubstituteTo(this, bank[9]);
            bank[11].CopySubstituteTo(this, bank[10]);
            _personTemp.CopySubstituteTo(this, bank[11]);
        }
        /// <summary>
        /// Swaps zones, launch points and initial directions between the players with the same
        /// index on the two teams, in both the live attributes and the stored person attributes.
        /// Zone centres are recomputed afterwards from the swapped data.
        /// </summary>
        private void SwitchSide()
        {
            for (int i = 0; i < 9; i++)
            {
                Player player1 = _playersTeam1[i];
                Player player2 = _playersTeam2[i];
                ExtensionMethods.Swap(ref player1._zoneXY1, ref player2._zoneXY1);
                ExtensionMethods.Swap(ref player1._zoneXY2, ref player2._zoneXY2);
                ExtensionMethods.Swap(ref player1._launchXY, ref player2._launchXY);
                ExtensionMethods.Swap(ref player1._attributes._initialDir, ref player2._attributes._initialDir);
                ExtensionMethods.Swap(ref _personAttributesTeam1[player1._personAttributesIndex]._initialDir, ref _personAttributesTeam2[player2._personAttributesIndex]._initialDir);
            }
            InitPlayersZoneCenterXY(_playersTeam1);
            InitPlayersZoneCenterXY(_playersTeam2);
            _reverseSide = !_reverseSide;
            _stars.SwitchSide();
        }

        /// <summary>
        /// A loose ball with sprite index 2 or less that lies in Y 355..385 or 767..797 wraps
        /// across the field: X below 32 goes to 608 and X above 608 goes to 32, while X exactly 32
        /// or 608 stays put. A wrapped ball gets velocity step 8 in its direction and a speed
        /// derived from the last thrower's thr.
        /// </summary>
        private void WarpGateCheckEnter()
        {
            if (_entityHoldingBall != null) return;
            if (_entityBall._spriteIndex > 2) return;
            if (_entityBall._terrainXY.Y >= 355 && _entityBall._terrainXY.Y <= 385 ||
            _entityBall._terrainXY.Y >= 767 && _entityBall._terrainXY.Y <= 797) { }
            else return;
            if (_entityBall._terrainXY.X < 32) _entityBall._terrainXY.X = 608;
            else if (_entityBall._terrainXY.X > 608) _entityBall._terrainXY.X = 32;
            else return;
            _entityBall._velocityXY = GetVelocityXYFromDir(_entityBall._dir, 8);
            SetBallSpeedFromThr(_playerThrower._attributes._thr);
        }
        private void UpdateDistanceBallToPlayers()
        {
            if (Bit7_IsClockPaused) return;
            Entity entity = _entityBall;
            // While the ball is held, distances are measured from the holder.
            if (_entityHoldingBall != null) entity = _entityHoldingBall;
            entity.UpdateDistanceBallToPlayers(this, _playersTeam1);
            entity.UpdateDistanceBallToPlayers(this, _playersTeam2);
        }
        private void SetPlayersHavingInput()
        {
            if (Bit7_IsClockPaused) return;
            // A team's input player is left unchanged while he holds the ball.
            if (_playerHavingInputTeam1 != _entityHoldingBall) _playerHavingInputTeam1 = GetPlayerNearestToBall(_playersTeam1);
            if (_playerHavingInputTeam2 != _entityHoldingBall) _playerHavingInputTeam2 = GetPlayerNearestToBall(_playersTeam2);
        }
        public void SetBallSpeedFromThr(int thr)
        {
            _entityBall._timer = thr / 2;
            // Ball speed is thr * (1/4 + 1/8 + 1/16), with each term truncated separately. For
            // example, thr = 100 gives 25 + 12 + 6 = 43, and the timer is set to 50.
            _ballSpeed = thr / 4 + thr / 8 + thr / 16;
        }
        /// <summary>
        /// Because the comparison is &lt;=, ties go to the later player in the array. Any non-empty
        /// array returns a player, since every distance passes the first test against int.MaxValue.
        /// </summary>
        private Player GetPlayerNearestToBall(Player[] players)
        {
            int distance = int.MaxValue;
            Player result = null;
            foreach (Player player in players)
            {
                if (player._distanceToBall <= distance)
                {
                    distance = player._distanceToBall;
                    result = player;
                }
            }
            return result;
        }
        /// <summary>
        /// For every pair of onscreen opponents, one distance is computed from player 2 to player
        /// 1's origin-adjusted point and stored in both players' tables. Entries for pairs with an
        /// offscreen player keep their earlier values.
        /// </summary>
        private void CalcDistanceBetweenOnscreenPlayers()
        {
            if (Bit7_IsClockPaused) return;
            foreach (Player player1 in _playersTeam1)
            {
                if (player1.Bit6_IsOffscreen) continue;
                Point point1 = new Point(player1._terrainXY.X + player1._originXY.X, player1._terrainXY.Y + player1._originXY.Y);
                foreach (Player player2 in _playersTeam2)
                {
                    if (player2.Bit6_IsOffscreen) continue;
                    Point point2;
                    int distance = player2.CalcVector(point1, out point2);
                    player1._distanceToOpposingPlayers[player2._index] = distance;
                    player2._distanceToOpposingPlayers[player1._index] = distance;
                }
            }
        }

        private void EntitiesThink()
        {
            // Players think alternately by index, with team 2 before team 1, and then the other
            // entities run their opcodes in a fixed order with the ball after the items.
            for (int i = 0; i < 9; i++)
            {
                _playersTeam2[i].Think(this);
                _playersTeam1[i].Think(this);
            }
            _entityDeck.ExecuteOpcode(this);
            _bounceDomes.EntityTop.ExecuteOpcode(this);
            _bounceDomes.EntityBottom.ExecuteOpcode(this);
            _entityBallHighLauncher.ExecuteOpcode(this);
            _entityItemCoins1.sub_D214_ExecuteOpcodeCoins(this);
            _entityItemCoins2.sub_D214_ExecuteOpcodeCoins(this);
            _entityItemCoins3.sub_D214_ExecuteOpcodeCoins(this);
            _entityItemCoins4.sub_D214_ExecuteOpcodeCoins(this);
            _entityItemToken1.sub_D272_ExecuteOpcodeToken(this);
            _entityItemToken2.sub_D272_ExecuteOpcodeToken(this);
            _entityItemEquipment.sub_D2A4_ExecuteOpcodeEquipment(this);
            _entityBall.ExecuteOpcode(this);
            _entityMedic1.ExecuteOpcode(this);
            _entityMedic2.ExecuteOpcode(this);
        }
        /// <summary>
        /// A loose ball with sprite index 2 or less between X 272 and 368 scores when it is above Y
        /// 32 moving up (goal flag true) or below Y 1120 moving down (flag false). The flag is
        /// inverted after a side switch. A true flag credits team 1, and a goal that counts for the
        /// thrower's opponents is an own goal credited to their input player.
        /// </summary>
        private void CheckGoal()
        {
            if (_entityHoldingBall != null) return;
            if (Bit7_IsClockPaused) return;
            if (_entityBall._spriteIndex > 2) return;
            if (_entityBall._terrainXY.X < 272) return;
            if (_entityBall._terrainXY.X > 368) return;
            bool ballInRightGoal;
            if (_entityBall._terrainXY.Y < 32 && _entityBall._velocityXY.Y < 0) ballInRightGoal = true;
            else if (_entityBall._terrainXY.Y > 1120 && _entityBall._velocityXY.Y > 0) ballInRightGoal = false;
            else return;
            if (_reverseSide) ballInRightGoal = !ballInRightGoal;
            if (!CheckGoalDoor(ballInRightGoal)) return;
            bool ownGoal = false;
            if (_playerThrower.Bit3_IsTeam1_IsElectrobounced)
            {
                if (!ballInRightGoal)
                {
                    _playerThrower = _playerHavingInputTeam2;
                    _textPanel._text = TextEnum.OwnGoal;
                    ownGoal = true;
                }
            }
            else
            {
                if (ballInRightGoal)
                {
                    _playerThrower = _playerHavingInputTeam1;
                    _textPanel._text = TextEnum.OwnGoal;
                    ownGoal = true;
                }
            }
            // The scorer's team is read from the credited player's team flag, so after an own goal
            // the other team's text is shown.
            if (!ownGoal) if (_playerThrower.Bit3_IsTeam1_IsElectrobounced) _textPanel._text = TextEnum.Team1Scored; else _textPanel._text = TextEnum.Team2Scored;
            _entityBall.Bit7_IsInvisible = true;
            IncScoreWithBonusPoints(ballInRightGoal, 10);
            _entityBall._terrainXY = new Point(320, 576);
            _entityBall._velocityXY = Point.Empty;
            Bit7_IsClockPaused = true;
            // Outside fast forward the text is cleared, so DrawMain shows the goal panel instead
            // of the team text.
            if (!Bit4_IsFastForward) _textPanel._text = TextEnum.None;
            _playerThrower._goalsScored++;
            _playerThrower.sub_CEEA_InitGoalerAnim(this);
            DrawStatusScores();
            goal = true;
        }
        /// <summary>
        /// Goals are unrestricted unless the held token sprite is 0x3F. In that case the outcome
        /// depends on the holder's initial direction: a holder with direction 0 and no side switch
        /// lets only true-flag goals count, and a side switch inverts this.
        /// </summary>
        private bool CheckGoalDoor(bool markingSide)
        {
            if (_token._heldSpriteIndex != 0x3F) return true;
            if (_token._holdingPlayer._attributes._initialDir == 0) return markingSide != _reverseSide;
            else return markingSide == _reverseSide;
        }

        private void MoveBallPlayersMedicsHandleWallsAndBounce()
        {
            if (_entityHoldingBall == null)
            {
                if (!Bit2_IsBallInScoreMultiplier)
                {
                    // The ball uses a wall margin of 32 for sprite indexes up to 2 and 24 above
                    // that. It does not move while held or while it is inside a score multiplier.
                    int margin = 24;
                    if (_entityBall._spriteIndex <= 2) margin = 32;
                    _entityBall.MoveAndHandleWallsAndBounce(margin);
                }
            }
            foreach (Player player in _playersTeam1) player.MoveAndHandleWallsAndBounce(48);
            foreach (Player player in _playersTeam2) player.MoveAndHandleWallsAndBounce(48);
            _entityMedic1.MoveAndHandleWallsAndBounce(48);
            _entityMedic2.MoveAndHandleWallsAndBounce(48);
        }

        /// <summary>
        /// A negative height selects the full screen height, which the status-bar drawing uses.
        /// </summary>
        private void SetClipHeight(int height)
        {
            if (height < 0) SetClipHeight(_screen.Height);
            else _g.SetClip(new Rectangle(0, 0, _screen.Width, height));
        }
        private void DrawStatusBackground()
        {
            SetClipHeight(-1);
            _g.DrawImage(SpriteManager.GetBitmap(BitmapEnum.Status), 0, _viewHeight);
        }
        public void DrawStatusScores()
        {
            SetClipHeight(-1);
            DrawStatusScore(_scoreTeam1, 2);
            DrawStatusScore(_scoreTeam2, 35);
        }
        /// <summary>
        /// Pads the score to at least three digits and draws one digit every 8 pixels from column
        /// x. A score of 7 draws 007, and a score of 1000 or more draws four digits.
        /// </summary>
        private void DrawStatusScore(int score, int x)
        {
            string strScore = score.ToString().PadLeft(3, '0');
            foreach (char c in strScore)
            {
                _g.DrawImage(SpriteManager.GetBank(BankEnum.DigitSpr)[c - '0'], x * 8, 187);
                x++;
            }
        }
        private void DrawStatusRemainingTime()
        {
            SetClipHeight(-1);
            int x = 19;
            string strRemainingTime = _legRemainingTime.ToString().PadLeft(2, '0');
            foreach (char c in strRemainingTime)
            {
                _g.DrawImage(SpriteManager.GetBank(BankEnum.DigitSpr)[c - '0'], x * 8, 186);
                x++;
            }
        }
        private void DrawStatusPlayersHealth()
        {
            SetClipHeight(-1);
            DrawStatusPlayerHealth(_playerHavingInputTeam1, 64, 193, SpriteManager.BlueBrush);
            DrawStatusPlayerHealth(_playerHavingInputTeam2, 224, 193, SpriteManager.RedBrush);
        }
        /// <summary>
        /// The bar is 32 pixels wide and is cleared before the fill. The filled length is health /
        /// 4, so health 100 fills 25 pixels.
        /// </summary>
        private void DrawStatusPlayerHealth(Player player, int x, int y, Brush brush)
        {
            int nbSegmentsDrawn;
            nbSegmentsDrawn = player._attributes._health / 4;
            _g.FillRectangle(SpriteManager.BackgroundBrush, x, y, 32, 3);
            _g.FillRectangle(brush, x, y, nbSegmentsDrawn, 3);
        }
        /// <summary>
        /// The slot is chosen by whether the player is team 1's input player. Its field position is
        /// the screen spot plus _scrollXY, the same offset handed to Draw, so it lands at a fixed
        /// point in the bar.
        /// </summary>
        public void DrawStatusToken(Entity entity, Player player)
        {
            SetClipHeight(-1);
            int x;
            if (player == _playerHavingInputTeam1) x = 56; else x = 264;
            _entityStatusLed._spriteIndex = entity._spriteIndex;
            _entityStatusLed._terrainXY.X = x + _scrollXY.X;
            _entityStatusLed._terrainXY.Y = _viewHeight + 8 + _scrollXY.Y;
            _entityStatusLed.Draw(_g, _scrollXY);
        }
        private void DrawStatusLeds()
        {
            // Returns early when neither input player has changed. In Practice, only team 1's
            // input player is checked.
            if (_playerHavingInputTeam1 == _playerHavingLedsTeam1) if (_playerHavingInputTeam2 == _playerHavingLedsTeam2 || _gameType == GameTypeEnum.Practice) return;
            DrawStatusLedsOff();
            _playerHavingLedsTeam1 = _playerHavingInputTeam1;
            // Team 1's LED goes at X 104, 120 or 136 for _pos up to 1, _pos 2, or higher. Team 2
            // mirrors this at 216, 200 or 184.
            if (_playerHavingInputTeam1._attributes._pos <= 1)
            {
                _entityStatusLed._spriteIndex = 0x2B;
                DrawStatusLedsOn(104 + 0);
            }
            else if (_playerHavingInputTeam1._attributes._pos == 2)
            {
                _entityStatusLed._spriteIndex = 0x2C;
                DrawStatusLedsOn(104 + 16);
            }
            else
            {
                _entityStatusLed._spriteIndex = 0x2D;
                DrawStatusLedsOn(104 + 32);
            }
            // When team 2's input player is invisible, his LED is not lit and
            // _playerHavingLedsTeam2 is not updated, so the check fails again on the next frame.
            if (!_playerHavingInputTeam2.Bit7_IsInvisible)
            {
                _playerHavingLedsTeam2 = _playerHavingInputTeam2;
                if (_playerHavingInputTeam2._attributes._pos <= 1)
                {
                    _entityStatusLed._spriteIndex = 0x30;
                    DrawStatusLedsOn(104 + 80 + 32);
                }
                else if (_playerHavingInputTeam2._attributes._pos == 2)
                {
                    _entityStatusLed._spriteIndex = 0x2F;
                    DrawStatusLedsOn(104 + 80 + 16);
                }
                else
                {
                    _entityStatusLed._spriteIndex = 0x2E;
                    DrawStatusLedsOn(104 + 80 + 0);
                }
            }
        }
        private void DrawStatusLedsOn(int x)
        {
            SetClipHeight(-1);
            _entityStatusLed._terrainXY.X = _scrollXY.X + x;
            _entityStatusLed._terrainXY.Y = _scrollXY.Y + 8 + _viewHeight;
            _entityStatusLed.Draw(_g, _scrollXY);
        }
        /// <summary>
        /// Draws all six LED slots using the X positions and sprite indexes from the status table,
        /// with 6 added to each sprite index.
        /// </summary>
        private void DrawStatusLedsOff()
        {
            SetClipHeight(-1);
            _entityStatusLed._terrainXY.Y = _scrollXY.Y + 8 + _viewHeight;
            for (int i = 0; i < 6; i++)
            {
                _entityStatusLed._terrainXY.X = _scrollXY.X + GetStatusXY(i, out _entityStatusLed._spriteIndex);
                _entityStatusLed._spriteIndex += 6;
                _entityStatusLed.Draw(_g, _scrollXY);
            }
        }
        /// <summary>
        /// The table has 4 bytes per slot: an X word followed by a sprite-index word.
        /// </summary>
        private static int GetStatusXY(int index, out int spriteIndex)
        {
            int address = 0x2A8A + index * 4;
            spriteIndex = ExtensionByte.ReadWord(Game.AtariDisk, Game.AtariRamToDisk(address + 2));
            return ExtensionByte.ReadWord(Game.AtariDisk, Game.AtariRamToDisk(address));
        }

        /// <summary>
        /// Health bars and timekeeping run every frame. Field and sprite drawing are skipped in
        /// fast forward. While the clock is paused, an overlay is drawn: the injured panel in medic
        /// states up to 1, the goal panel when no text is set, and the text panel otherwise.
        /// </summary>
        private void DrawMain()
        {
            DrawStatusPlayersHealth();
            HandleTime();
            if (!Bit4_IsFastForward)
            {
                DrawTerrainWallsAndBackground();
                DrawSprites();
            }
            if (!_noDrawing) if (Bit7_IsClockPaused)
                {
                    SetClipHeight(_viewHeight);
                    if (Bit3_IsPlayerInjured)
                    {
                        if (_injuryState <= 1) _g.DrawImage(SpriteManager.GetBitmap(BitmapEnum.PanelInjured), 16, 8);
                        else _textPanel.DrawTextGeneric(this, _g);
                    }
                    else
                    {
                        if (_textPanel._text == TextEnum.None) _g.DrawImage(SpriteManager.GetBitmap(BitmapEnum.PanelGoal), 16, 8);
                        else _textPanel.DrawTextGeneric(this, _g);
                    }
                    SetClipHeight(-1);
                }
        }
        /// <summary>
        /// Time moves on even while the clock is paused, but only the leg timer and possession
        /// counters stop then. Stars, the token countdown and the status time display still update
        /// each game second.
        /// </summary>
        private void HandleTime()
        {
            _remainingTimeInTheSecond -= _timeSpeed;
            if (_remainingTimeInTheSecond <= 0)
            {
                _remainingTimeInTheSecond = 50;
                _stars.CheckFullRowActivated(this);
                if (!Bit7_IsClockPaused)
                {
                    _legRemainingTime--;
                    IncrementTimeInPossession();
                }
                if (_token._heldSpriteIndex != 0) _token._remainingSeconds--;
                DrawStatusRemainingTime();
                if (_token._remainingSeconds == 0) _token.Dispose(this);
                if (!Bit7_IsClockPaused)
                {
                    // When a leg ends, sides switch, the leg count rises and the clock pauses for
                    // the relaunch. Leg 2 shows Match Over and any other leg shows Half Time, with
                    // both scores written into the text.
                    if (_legRemainingTime == 0)
                    {
                        SwitchSide();
                        _leg++;
                        Bit7_IsClockPaused = true;
                        _legRemainingTime = _legDuration;
                        if (_leg != 2)
                        {
                            _textPanel._text = TextEnum.HalfTime;
                            _textPanel._timer = 0;
                            Text text = TextPanel.GetText(TextEnum.HalfTime);
                            text.WriteNumber(_scoreTeam1, 14, 3);
                            text.WriteNumber(_scoreTeam2, 21, 3);
                        }
                        else
                        {
                            _textPanel._text = TextEnum.MatchOver;
                            _textPanel._timer = 0;
                            Text text = TextPanel.GetText(TextEnum.MatchOver);
                            text.WriteNumber(_scoreTeam1, 23, 3);
                            text.WriteNumber(_scoreTeam2, 30, 3);
                        }
                    }
                }
            }
            // Each flip toggles the medic team flags and the visibility of the player and goal
            // indicators, which makes them flash.
            _flashingTimer--;
            if (_flashingTimer < 0)
            {
                _flashingTimer = _flashingDurationB;
                ExtensionMethods.Swap(ref _flashingDurationA, ref _flashingDurationB);
                _entityMedic1.Bit3_IsTeam1_IsElectrobounced = !_entityMedic1.Bit3_IsTeam1_IsElectrobounced;
                _entityMedic2.Bit3_IsTeam1_IsElectrobounced = !_entityMedic2.Bit3_IsTeam1_IsElectrobounced;
                _entityPlayerIndicatorTeam1.Bit7_IsInvisible = !_entityPlayerIndicatorTeam1.Bit7_IsInvisible;
                _entityPlayerIndicatorTeam2.Bit7_IsInvisible = !_entityPlayerIndicatorTeam2.Bit7_IsInvisible;
                _entityGoalIndicatorLeft.Bit7_IsInvisible = !_entityGoalIndicatorLeft.Bit7_IsInvisible;
                _entityGoalIndicatorRight.Bit7_IsInvisible = !_entityGoalIndicatorRight.Bit7_IsInvisible;
            }
        }
        /// <summary>
        /// Y 576 divides the halves. A team 1 whose first player has initial direction 0 is in the
        /// opponents' half when the ball's Y is 576 or less, and otherwise when it is above 576.
        /// Team 2 is credited in every other case.
        /// </summary>
        private void IncrementTimeInPossession()
        {
            if (_entityBall._terrainXY.Y <= 576 && _playersTeam1[0]._attributes._initialDir == 0 || _entityBall._terrainXY.Y > 576 && _playersTeam1[0]._attributes._initialDir != 0)
            {
                _timeInOpponentsHalfTeam1++;
            }
            else
            {
                _timeInOpponentsHalfTeam2++;
            }
            if (_entityHoldingBall != null)
            {
                Player player = _entityHoldingBall.GetPlayer;
                player._timeInPossession++;
            }
        }

        private void DrawTerrainWallsAndBackground()
        {
            if (_noDrawing) return;
            SetClipHeight(_viewHeight);
            // The field is drawn at minus the scroll offset, so the view's top-left is at the
            // screen origin. It is clipped to the view rows.
            _g.DrawImage(_field, -_scrollXY.X, -_scrollXY.Y);
            SetClipHeight(-1);
        }

        private void DrawSprites()
        {
            if (_noDrawing) return;
            DrawEntity(_entityDeck);
            DrawEntity(_entityDeck);
            // The bounce domes are drawn always for one VersionEnum value and only at sprite 0x88
            // for the other. Any other value throws.
            if (SpriteManager.Version == VersionEnum.Atari)
            {
                DrawEntity(_bounceDomes.EntityTop);
                DrawEntity(_bounceDomes.EntityBottom);
            }
            else if (SpriteManager.Version == VersionEnum.Amiga)
            {
                if (_bounceDomes.EntityTop._spriteIndex == 0x88) DrawEntity(_bounceDomes.EntityTop);
                if (_bounceDomes.EntityBottom._spriteIndex == 0x88) DrawEntity(_bounceDomes.EntityBottom);
            }
            else throw new Exception();
            foreach (Entity item in _scoreMultipliers._entities) DrawEntity(item);
            DrawEntity(Electrobounces.EntityLeft);
            DrawEntity(Electrobounces.EntityRight);
            _stars.Draw(this);
            DrawItems();
            OrderPlayersAndMedics();
            // ballLayer chooses whether the ball is drawn over the players (1) or under them (2).
            // Any other value throws.
            int ballLayer = -1;
            // With an injury the ball is under the players when still and over them when moving. A
            // loose ball is over when its sprite index is above 2 or it is moving. A carrying
            // player who is not jumping puts it over; a jumping one puts it over for directions 3
            // to 5 and under otherwise.
            if (_playerInjured != null)
            {
                if (_entityBall._velocityXY.IsEmpty) ballLayer = 2; else ballLayer = 1;
            }
            else
            {
                if (_entityHoldingBall == _entityTerrainCenter || _entityHoldingBall == null)
                {
                    if (_entityBall._spriteIndex > 2) ballLayer = 1; else if (_entityBall._velocityXY.IsEmpty) ballLayer = 2; else ballLayer = 1;
                }
                else
                {
                    if (!_entityHoldingBall.Bit1_IsJumping)
                    {
                        ballLayer = 1;
                    }
                    else
                    {
                        if (_entityHoldingBall._dir >= 3 && _entityHoldingBall._dir <= 5) ballLayer = 1; else ballLayer = 2;
                    }
                }
            }
            if (ballLayer == 1)
            {
                DrawPlayersAndMedic();
                DrawEntity(_entityBall);
            }
            else if (ballLayer == 2)
            {
                DrawEntity(_entityBall);
                DrawPlayersAndMedic();
            }
            else throw new Exception();
            // Indicators and the high launcher come last, so they sit above players and ball.
            DrawIndicatorsPlayersAndGoal();
            DrawEntity(_entityBallHighLauncher);
        }
        private void DrawItems()
        {
            DrawEntity(_entityItemToken1);
            DrawEntity(_entityItemToken2);
            DrawEntity(_entityItemEquipment);
            DrawEntity(_entityItemCoins1);
            DrawEntity(_entityItemCoins2);
            DrawEntity(_entityItemCoins3);
            DrawEntity(_entityItemCoins4);
        }
        /// <summary>
        /// A bubble sort by Y, with falling entities counted 16 rows higher. Equal values are never
        /// swapped. Because the order carries over between frames, a pass is usually already close
        /// to sorted.
        /// </summary>
        private void OrderPlayersAndMedics()
        {
            while (true)
            {
                bool swapped = false;
                for (int i = 0; i < 19; i++)
                {
                    Entity entity1 = _orderedEntities[i];
                    Entity entity2 = _orderedEntities[i + 1];
                    int y1 = entity1._terrainXY.Y;
                    if (entity1.Bit4_IsFalling) y1 -= 16;
                    int y2 = entity2._terrainXY.Y;
                    if (entity2.Bit4_IsFalling) y2 -= 16;
                    if (y1 <= y2) continue;
                    ExtensionMethods.Swap(ref _orderedEntities[i], ref _orderedEntities[i + 1]);
                    swapped = true;
                }
                if (!swapped) break;
            }
        }
        private void DrawPlayersAndMedic()
        {
            foreach (Entity entity in _orderedEntities) DrawEntity(entity);
        }
        /// <summary>
        /// Clips to the view so no sprite spills into the status bar, then restores full-screen
        /// clipping for the status drawing.
        /// </summary>
        public void DrawEntity(Entity entity)
        {
            SetClipHeight(_viewHeight);
            entity.Draw(_g, _scrollXY);
            SetClipHeight(-1);
        }
        /// <summary>
        /// Tile coordinates are on a 32-pixel grid. DrawTileAmiga below uses a 16-pixel grid.
        /// </summary>
        public void DrawTile(Bitmap bitmap, int x, int y)
        {
            SetClipHeight(_viewHeight);
            _g.DrawImage(bitmap, x * 32 - _scrollXY.X, y * 32 - _scrollXY.Y);
            SetClipHeight(-1);
        }
        public void DrawTileAmiga(Bitmap bitmap, int x, int y)
        {
            SetClipHeight(_viewHeight);
            _g.DrawImage(bitmap, x * 16 - _scrollXY.X, y * 16 - _scrollXY.Y);
            SetClipHeight(-1);
        }
        private void DrawIndicatorsPlayersAndGoal()
        {
            if (Bit7_IsClockPaused) return;
            DrawEntity(_entityPlayerIndicatorTeam1);
            // In Practice there is no team 2 indicator.
            if (_gameType != GameTypeEnum.Practice) DrawEntity(_entityPlayerIndicatorTeam2);
            DrawEntity(_entityGoalIndicatorLeft);
            DrawEntity(_entityGoalIndicatorRight);
        }

        /// <summary>
        /// Aims to put the entity at (160,92), the centre of the 320x184 view. The step is |delta|
        /// / 8 + 1, capped at 16: a delta of 100 gives 13 and a delta of 5 gives 1. Before leg 2, X
        /// moves only when the step is at least 2 (delta 8 or more), which leaves a small
        /// horizontal dead zone; Y always moves.
        /// </summary>
        private void CenterScreenOnEntity(Entity entity)
        {
            int targetX = entity._terrainXY.X - 160, targetY = entity._terrainXY.Y - 92;
            int scrollX = _scrollXY.X, scrollY = _scrollXY.Y;
            int step = CenterScreenOnEntity_Helper(targetX, scrollX);
            if (_leg >= 2 || step >= 2)
            {
                if (targetX > scrollX)
                {
                    scrollX += step;
                    if (scrollX > targetX) scrollX = targetX;
                    if (scrollX > 320) scrollX = 320;
                }
                else if (targetX < scrollX)
                {
                    scrollX -= step;
                    if (scrollX < targetX) scrollX = targetX;
                    if (scrollX < 0) scrollX = 0;
                }
            }
            _scrollXY.X = scrollX;
            step = CenterScreenOnEntity_Helper(targetY, scrollY);
            if (targetY > scrollY)
            {
                scrollY += step;
                if (scrollY > targetY) scrollY = targetY;
                if (scrollY > 968) scrollY = 968;
            }
            else if (targetY < scrollY)
            {
                scrollY -= step;
                if (scrollY < targetY) scrollY = targetY;
                if (scrollY < 0) scrollY = 0;
            }
            _scrollXY.Y = scrollY;
            int indicatorY;
            // The goal indicators sit at the top of the view in the upper half (scroll Y up to
            // 484) and 183 rows lower otherwise.
            if (scrollY <= 484) indicatorY = scrollY + 1; else indicatorY = scrollY + 0xb7;
            _entityGoalIndicatorLeft._terrainXY.Y = indicatorY;
            _entityGoalIndicatorRight._terrainXY.Y = indicatorY;
        }
        private int CenterScreenOnEntity_Helper(int target, int current)
        {
            int step = target - current;
            if (step < 0) step = -step;
            step >>= 3;
            step += 1;
            if (step > 0x10) step = 0x10;
            return step;
        }
        /// <summary>
        /// Runs while paused and before the launcher starts. It waits for a busy holder, such as a
        /// scorer in his goal animation, to finish, then makes the field centre at (320,576) the
        /// holder so the camera glides there. The camera is in place at scroll Y 576 - 92 = 484.
        /// The ball is then hidden and the token cleared, and the launch starts once every player
        /// stands on his launch point facing his initial direction.
        /// </summary>
        private void HandleAnimGoalToInitLaunch()
        {
            if (Bit5_IsLauncherAnimStarted) return;
            if (_entityHoldingBall != null)
            {
                if (_entityHoldingBall.Bit0_IsBusy) return;
                if (_textPanel._text == TextEnum.None) _textPanel._text = TextEnum.VS;
            }
            _entityHoldingBall = _entityTerrainCenter;
            _entityTerrainCenter._terrainXY = new Point(320, 576);
            _entityTerrainCenter.Bit0_IsBusy = false;
            if (_scrollXY.Y != 484) return;
            _entityBall.Bit7_IsInvisible = true;
            _token.Dispose(this);
            foreach (Player player in _playersTeam1)
            {
                if (player._terrainXY != player._launchXY) return;
                if (player._dir != player._attributes._initialDir) return;
            }
            foreach (Player player in _playersTeam2)
            {
                if (player._terrainXY != player._launchXY) return;
                if (player._dir != player._attributes._initialDir) return;
            }
            _entityDeck._opcodeIndex = 0;
            _entityHoldingBall = null;
            Bit5_IsLauncherAnimStarted = true;
            _entityBall.Bit7_IsInvisible = true;
            _entityBall._terrainXY = new Point(320, 576);
            _entityBall._velocityXY = Point.Empty;
            Bit2_IsBallInScoreMultiplier = false;
        }
        /// <summary>
        /// Follows the deck animation. At deck opcode 19 the ball appears and starts its launch
        /// opcodes. At ball opcode 11 the high launcher shows. At ball opcode 21 the clock
        /// restarts, except in leg 2, and both inputs are reset.
        /// </summary>
        private void HandleDeck()
        {
            if (!Bit5_IsLauncherAnimStarted) return;
            if (_entityDeck._opcodeIndex < 19) return;
            if (_entityDeck._opcodeIndex == 19)
            {
                _entityBall.Bit7_IsInvisible = false;
                _entityBall._pOpcodes = 0x561E;
                _entityBall._opcodeIndex = 0;
            }
            else
            {
                if (_entityBall._opcodeIndex < 11) return;
                if (_entityBall._opcodeIndex == 11)
                {
                    _entityBallHighLauncher.Bit7_IsInvisible = false;
                }
                else
                {
                    if (_entityBall._opcodeIndex != 21) return;
                    if (_leg != 2) Bit7_IsClockPaused = false;
                    Bit5_IsLauncherAnimStarted = false;
                    _input1.Reset();
                    _input2.Reset();
                }
            }
        }

        /// <summary>
        /// true credits team 1. Multiplier 0 adds nothing extra, 1 adds half again (truncated), and
        /// any other value adds the full value again. With value 10 the totals are 10, 15 and 20.
        /// </summary>
        public void IncScoreWithBonusPoints(bool side, int value)
        {
            if (side)
            {
                IncScoreWithBonusPoints_Helper(ref _scoreTeam1, ref _bonusPointsTeam1, value);
                if (_scoreMultipliers._team1 != 0)
                {
                    if (_scoreMultipliers._team1 == 1) IncScoreWithBonusPoints_Helper(ref _scoreTeam1, ref _bonusPointsTeam1, value / 2);
                    else IncScoreWithBonusPoints_Helper(ref _scoreTeam1, ref _bonusPointsTeam1, value);
                }
            }
            else
            {
                IncScoreWithBonusPoints_Helper(ref _scoreTeam2, ref _bonusPointsTeam2, value);
                if (_scoreMultipliers._team2 != 0)
                {
                    if (_scoreMultipliers._team2 == 1) IncScoreWithBonusPoints_Helper(ref _scoreTeam2, ref _bonusPointsTeam2, value / 2);
                    else IncScoreWithBonusPoints_Helper(ref _scoreTeam2, ref _bonusPointsTeam2, value);
                }
            }
        }
        /// <summary>
        /// Bonus points are counted only while the ball is visible.
        /// </summary>
        private void IncScoreWithBonusPoints_Helper(ref int score, ref int bonusPoints, int value)
        {
            score += value;
            if (!_entityBall.Bit7_IsInvisible) bonusPoints += value;
        }

        /// <summary>
        /// Each BitN property reads or writes its single bit in _flags through the mask made in the
        /// constructor.
        /// </summary>
        public bool Bit0_IsComputerPlayer1
        {
            get { return _flags[_bit0_isComputerPlayer1]; }
            set { _flags[_bit0_isComputerPlayer1] = value; }
        }
        public bool Bit1_IsComputerPlayer2
        {
            get { return _flags[_bit1_isComputerPlayer2]; }
            set { _flags[_bit1_isComputerPlayer2] = value; }
        }
        public bool Bit2_IsBallInScoreMultiplier
        {
            get { return _flags[_bit2_isBallInScoreMultiplier]; }
            set { _flags[_bit2_isBallInScoreMultiplier] = value; }
        }
        public bool Bit3_IsPlayerInjured
        {
            get { return _flags[_bit3_isPlayerInjured]; }
            set { _flags[_bit3_isPlayerInjured] = value; }
        }
        public bool Bit4_IsFastForward
        {
            get { return _flags[_bit4_isFastForward]; }
            set { _flags[_bit4_isFastForward] = value; }
        }
        public bool Bit5_IsLauncherAnimStarted
        {
            get { return _flags[_bit5_isLauncherAnimStarted]; }
            set { _flags[_bit5_isLauncherAnimStarted] = value; }
        }
        public bool Bit6_ExitMatch
        {
            get { return _flags[_bit6_exitMatch]; }
            set { _flags[_bit6_exitMatch] = value; }
        }
        public bool Bit7_IsClockPaused
        {
            get { return _flags[_bit7_isClockPaused]; }
            set { _flags[_bit7_isClockPaused] = value; }
        }

        public Bitmap Screen {  get { return _screen; } }
        public Point   ScrollXY { get { return _scrollXY; } }
        public GameTypeEnum GameType { get { return _gameType; } }
        public int Leg { get { return _leg; } }

        /// <summary>
        /// Settable, so code outside Match can hand input, thrower or possession to another entity.
        /// </summary>
        public Player PlayerHavingInputTeam1 { get { return _playerHavingInputTeam1; } set { _playerHavingInputTeam1 = value; } }
        public Player PlayerHavingInputTeam2 { get { return _playerHavingInputTeam2; } set { _playerHavingInputTeam2 = value; } }
        public Player PlayerThrower { get { return _playerThrower; } set { _playerThrower = value; } }
        public Entity EntityHoldingBall { get { return _entityHoldingBall; } set { _entityHoldingBall = value; } }
        public Entity EntityTerrainCenter { get { return _entityTerrainCenter; } set { _entityTerrainCenter = value; } }

        public Entity EntityBall { get { return _entityBall; } }
        public Entity EntityMedic1 { get { return _entityMedic1; } }
        public Entity EntityMedic2 { get { return _entityMedic2; } }
        public Entity EntityStatusLed { get { return _entityStatusLed; } }
        public Entity EntityItemToken1 { get { return _entityItemToken1; } }
        public Entity EntityItemToken2 { get { return _entityItemToken2; } }
        public Entity EntityItemEquipment { get { return _entityItemEquipment; } }
        public Entity EntityItemCoins1 { get { return _entityItemCoins1; } }
        public Entity EntityItemCoins2 { get { return _entityItemCoins2; } }
        public Entity EntityItemCoins3 { get { return _entityItemCoins3; } }
        public Entity EntityItemCoins4 { get { return _entityItemCoins4; } }
        public Player[] PlayersTeam1 { get { return _playersTeam1; } }
        public Player[] PlayersTeam2 { get { return _playersTeam2; } }

        public int ScoreTeam1 { get { return _scoreTeam1; } set { _scoreTeam1 = value; } }
        public int ScoreTeam2 { get { return _scoreTeam2; } set { _scoreTeam2 = value; } }
        public ScoreMultipliers ScoreMultipliers { get { return _scoreMultipliers; } }
        public Electrobounces Electrobounces { get { return _electrobounces; } }

        /// <summary>
        /// Both edges are inclusive: X from scroll X to scroll X + 320 and Y from scroll Y to
        /// scroll Y + 184, a region one pixel larger than the view in each direction.
        /// </summary>
        public bool IsOnscreen(Point p) {
            if (p.Y - _scrollXY.Y >= 0)
            {
                if (p.Y - _scrollXY.Y <= 184)
                {
                    if (p.X - _scrollXY.X >= 0)
                    {
                        if (p.X - _scrollXY.X <= 320)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
        public int BallSpeed { get { return _ballSpeed; } set { _ballSpeed = value; } }
        /// <summary>
        /// Temp ignores the index and any unknown type throws.
        /// </summary>
        public Attributes GetPersonAttributes(int personAttributesIndex, AttributesTypeEnum personAttributesType)
        {
            if (personAttributesType == AttributesTypeEnum.Team1) return _personAttributesTeam1[personAttributesIndex]; else
                if (personAttributesType == AttributesTypeEnum.Team2) return _personAttributesTeam2[personAttributesIndex]; else
                if (personAttributesType == AttributesTypeEnum.Temp) return _personAttributesTemp; else
                if (personAttributesType == AttributesTypeEnum.Market) return _personAttributesMarket[personAttributesIndex]; else throw new Exception();
        }
        /// <summary>
        /// Each list entry is 4 bytes, and the entry at index is returned as the opcode pointer.
        /// </summary>
        public static int GetOpcodesFromOpcodesList(int pOpcodesList, int index)
        {
            int address = pOpcodesList + index * 4;
            return (int)ExtensionByte.ReadLong(Game.AtariDisk, Game.AtariRamToDisk(address));
        }
        /// <summary>
        /// One byte per direction difference, read from the disk data.
        /// </summary>
        public static int GetTackleDefMalus(int deltaDir)
        {
            int address = 0x582 + deltaDir;
            return ExtensionByte.ReadByte(Game.AtariDisk, Game.AtariRamToDisk(address));
        }
        /// <summary>
        /// The X and Y mirror tables are 8 bytes apart, one byte per direction.
        /// </summary>
        public static int GetMirrorXFromDir(int dir)
        {
            int address = 0x607E + 8 + dir;
            return ExtensionByte.ReadByte(Game.AtariDisk, Game.AtariRamToDisk(address));
        }
        public static int GetMirrorYFromDir(int dir)
        {
            int address = 0x607E + 16 + dir;
            return ExtensionByte.ReadByte(Game.AtariDisk, Game.AtariRamToDisk(address));
        }
        /// <summary>
        /// Entries 0 to 7 are used when initialDir is 0 and the next eight otherwise.
        /// </summary>
        public static int GetDirBallBlockedByGoal(int dir, int initialDir) //goal wall deflection
        {
            int address = 0xD714 + dir;
            if (initialDir != 0) address += 8;
            return ExtensionByte.ReadByte(Game.AtariDisk, Game.AtariRamToDisk(address));
        }
        /// <summary>
        /// 32 bytes per velocity step and 4 per direction, holding a signed X word and then a
        /// signed Y word. Velocity 8 and direction 2 read 264 bytes past the table start at 0x6076
        /// + 32.
        /// </summary>
        public static Point GetVelocityXYFromDir(int dir, int velocity)
        {
            int address = velocity * 32 + dir * 4;
            int address2 = 0x6076 + 32 + address;
            return new Point(ExtensionByte.ReadWordSigned(Game.AtariDisk, Game.AtariRamToDisk(address2)), ExtensionByte.ReadWordSigned(Game.AtariDisk, Game.AtariRamToDisk(address2 + 2)));
        }
        /// <summary>
        /// Assigned by every Match constructor, so it refers to the most recently created match.
        /// </summary>
        public static Match _instance = null;
        public static Match Instance { get { return _instance; } }
        /// <summary>
        /// When set, field, sprite and panel drawing are skipped while the status bar is still
        /// drawn.
        /// </summary>
        public static bool _noDrawing = false;
    }
}
