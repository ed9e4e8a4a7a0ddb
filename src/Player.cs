/*
 * Models one player of the match. The constructor decodes the player's fixed-size record from a
 * byte buffer, and Think runs once per frame to steer the player. Each frame first chooses an
 * action: joystick input (sub_F47E), the AI routines, or the walk to a start spot while the clock
 * is paused. That choice sets _targetXY, the direction, the animation list and the _pThink state.
 * Think then runs the routine that _pThink selects, undoes overlaps with opponents, executes one
 * animation opcode and refreshes the sprite origin. Ball, thrower, holder, inputs and tokens live
 * on the shared Match, so the pickup, tackle and throw routines coordinate through it, while stats
 * feed lookup tables read from Game.AtariDisk.
 */
using System;
using System.Drawing;

namespace Speedball2
{
    /// <summary>
    /// Player struct size              : 0x72 (114 bytes)
    /// </summary>
    public class Player : Entity
    {
        /// <summary>
        /// 0 to 8, within the team
        /// </summary>
        public int _index;

        /// <summary>
        /// Compared with 16 for a ball pickup, with 64 for pressure from the opposing input player,
        /// and with twice int when searching for receivers or opponents.
        /// </summary>
        public int _distanceToBall;
        /// <summary>
        /// Destination that the walk routines sub_EB7A and sub_EC0C steer toward, and the aim point
        /// for throws and jumps. Many AI helpers overwrite it as a side effect, so the last writer
        /// before a move decides where the player goes.
        /// </summary>
        public Point _targetXY;
        /// <summary>
        /// Spot the player walks back to while the clock is paused in any leg other than 2
        /// (sub_D2DE_SetInput).
        /// </summary>
        public Point _launchXY;
        /// <summary>
        /// Midpoint of the zone rectangle, set by InitZoneCenterXY. AI helpers compare positions
        /// with it to tell which half of the zone a point lies in.
        /// </summary>
        public Point _zoneCenterXY;
        /// <summary>
        /// _zoneXY1 and _zoneXY2 are opposite corners of the player's zone. The clamps in sub_E41A
        /// and sub_E438 expect X1 ≤ X2 and Y1 ≤ Y2.
        /// </summary>
        public Point _zoneXY1;
        public Point _zoneXY2;
        /// <summary>
        /// _timeInPossession through _substitutions are one-byte statistics cleared by
        /// InitAttributesAndStats. Within this class only _successfulTackles and _goalsSaved are
        /// incremented.
        /// </summary>
        public int _timeInPossession;
        public int _goalsScored;
        public int _successfulTackles;
        public int _goalsSaved;
        public int _substitutions;
        /// <summary>
        /// Byte redrawn at each AI decision in sub_D742_AII and sub_E076. It is compared with
        /// halved agr and int for rolls, and its bits 3, 4 and 6 choose between symmetric options,
        /// so one draw drives every choice made in that frame.
        /// </summary>
        public int _random;
        /// <summary>
        /// Byte from the speed table (sub_DE88_CalcBonusFromSpd). Reach tests multiply it by 6 or
        /// 8, and sub_F290 and sub_F2E2 use it as the opcode index at which a jump or tackle ends.
        /// </summary>
        public int _bonusFromSpd;
        /// <summary>
        /// Current stats. Tackles lower them, with a floor of 100, and equipment or the backup
        /// methods replace them; the replaced values are kept in the Temp and equipment backup
        /// fields below.
        /// </summary>
        public Attributes _attributes;
        /// <summary>
        /// The Temp fields hold the saved stat values while BackupAttributesAgrEtcAndSetValue or
        /// BackupAttributeSpdAndSet100 is in effect. A value of 0 means no backup is active, which
        /// UnequipEquipment_Helper relies on.
        /// </summary>
        public int _agrTemp;
        public int _attTemp;
        public int _defTemp;
        public int _spdTemp;
        public int _thrTemp;
        public int _powTemp;
        public int _staTemp;
        public int _intTemp;
        /// <summary>
        /// Sprite of the carried equipment, or 0 for none. sub_FF3A_UnequipEquipment derives from
        /// it which stat to restore.
        /// </summary>
        public int _equipmentSpriteIndex;
        /// <summary>
        /// Stat value from before the equipment was picked up. The Temp variant below holds the
        /// value that applies when a stat backup is active at the same time.
        /// </summary>
        public int _equipmentBackupAttribute;
        public int _equipmentBackupAttributeTemp;
        public int _field_5B_b;
        /// <summary>
        /// Raw pointer to the person's attributes record, kept for Dump. The constructor derives
        /// _personAttributesIndex and _personAttributesType from it, and InitAttributesAndStats
        /// uses those to fetch the record from Match.
        /// </summary>
        public int _pPersonAttributes;
        public int _personAttributesIndex;
        public AttributesTypeEnum _personAttributesType;
        /// <summary>
        /// Distances to each of the nine opposing players, indexed by their _index. The proximity
        /// checks treat 30 or less as contact range.
        /// </summary>
        public int[] _distanceToOpposingPlayers;

        /// <summary>
        /// Constructor
        /// </summary>
        public Player(byte[] bytes, int offset, int index, bool isTeam1) : base(bytes, offset)
        {
            // Fields are read in on-disk order after the base Entity bytes. Each read advances
            // offset by its width, so reordering these lines shifts every later field.
            _index = index;
            offset += Entity.Size;
            _distanceToBall = ExtensionByte.ReadWord(bytes, offset); offset += 2;
            _targetXY = new Point(ExtensionByte.ReadWord(bytes, offset), ExtensionByte.ReadWord(bytes, offset + 2)); offset += 4;
            _launchXY = new Point(ExtensionByte.ReadWord(bytes, offset), ExtensionByte.ReadWord(bytes, offset + 2)); offset += 4;
            _zoneCenterXY = new Point(ExtensionByte.ReadWord(bytes, offset), ExtensionByte.ReadWord(bytes, offset + 2)); offset += 4;
            // The zone is stored as X1, X2, Y1, Y2: X1 sits at offset, X2 at +2, Y1 at +4 and Y2
            // at +6. The two points are therefore read crosswise before offset advances by 8
            // bytes.
            _zoneXY1 = new Point(ExtensionByte.ReadWord(bytes, offset), ExtensionByte.ReadWord(bytes, offset + 4));
            _zoneXY2 = new Point(ExtensionByte.ReadWord(bytes, offset + 2), ExtensionByte.ReadWord(bytes, offset + 6)); offset += 8;
            _timeInPossession = ExtensionByte.ReadByte(bytes, offset++);
            _goalsScored = ExtensionByte.ReadByte(bytes, offset++);
            _successfulTackles = ExtensionByte.ReadByte(bytes, offset++);
            _goalsSaved = ExtensionByte.ReadByte(bytes, offset++);
            _substitutions = ExtensionByte.ReadByte(bytes, offset++);
            _random = ExtensionByte.ReadByte(bytes, offset++);
            _bonusFromSpd = ExtensionByte.ReadByte(bytes, offset++);

            // The nested Attributes record is parsed in place, and then its width,
            // Attributes.Size, is skipped.
            _attributes = new Attributes(bytes, offset);
            offset += Attributes.Size;
            _agrTemp = ExtensionByte.ReadByte(bytes, offset++);
            _attTemp = ExtensionByte.ReadByte(bytes, offset++);
            _defTemp = ExtensionByte.ReadByte(bytes, offset++);
            _spdTemp = ExtensionByte.ReadByte(bytes, offset++);
            _thrTemp = ExtensionByte.ReadByte(bytes, offset++);
            _powTemp = ExtensionByte.ReadByte(bytes, offset++);
            _staTemp = ExtensionByte.ReadByte(bytes, offset++);
            _intTemp = ExtensionByte.ReadByte(bytes, offset++);
            _equipmentSpriteIndex = ExtensionByte.ReadByte(bytes, offset++);
            _equipmentBackupAttribute = ExtensionByte.ReadByte(bytes, offset++);
            _equipmentBackupAttributeTemp = ExtensionByte.ReadByte(bytes, offset++);
            _field_5B_b = ExtensionByte.ReadByte(bytes, offset++);
            // The 4-byte pointer minus the base of its table, divided by Attributes.Size, gives a
            // record index: base + 3 × Size yields index 3. GetAttributesBaseAddress also reports
            // which table it is, through _personAttributesType.
            _pPersonAttributes = (int)ExtensionByte.ReadLong(bytes, offset);
            _personAttributesIndex = (_pPersonAttributes - Attributes.GetAttributesBaseAddress(_pPersonAttributes, out _personAttributesType)) / Attributes.Size; offset += 4;
            // Nine 2-byte distances, one per opposing player.
            _distanceToOpposingPlayers = new int[9];
            for (int i = 0; i < 9; i++)
            {
                _distanceToOpposingPlayers[i] = ExtensionByte.ReadWord(bytes, offset);
                offset += 2;
            }
            // Layout guard: the bytes consumed since _offset must equal Size. Any field added or
            // resized here must keep the total unchanged, or construction throws.
            if (offset - _offset != Size)
                throw new Exception();
        }

        /// <summary>
        /// Reloads health, start direction, position and the eight stats from the person record
        /// held by Match, which undoes tackle damage and any equipment boost. It also clears the
        /// equipment sprite and the statistic counters; the Temp backups and _random keep their
        /// values.
        /// </summary>
        public void InitAttributesAndStats(Match match)
        {
            Attributes attrs = match.GetPersonAttributes(_personAttributesIndex, _personAttributesType);
            _attributes._health = attrs._health;
            _attributes._initialDir = attrs._initialDir;
            _attributes._pos = attrs._pos;
            _attributes._agr = attrs._agr;
            _attributes._att = attrs._att;
            _attributes._def = attrs._def;
            _attributes._spd = attrs._spd;
            _attributes._thr = attrs._thr;
            _attributes._pow = attrs._pow;
            _attributes._sta = attrs._sta;
            _attributes._int = attrs._int;

            _equipmentSpriteIndex = 0;
            _timeInPossession = 0;
            _goalsScored = 0;
            _successfulTackles = 0;
            _goalsSaved = 0;
            _substitutions = 0;
        }

        /// <summary>
        /// Sets the zone center to the rectangle's midpoint, with &amp; 0xFFFE clearing the low bit
        /// to keep it even. For example, X from 100 to 231 gives 331 / 2 = 165, stored as 164.
        /// </summary>
        public void InitZoneCenterXY()
        {
            _zoneCenterXY = new Point(((_zoneXY1.X + _zoneXY2.X) / 2) & 0xFFFE, ((_zoneXY1.Y + _zoneXY2.Y) / 2) & 0xFFFE);
        }

        /// <summary>
        /// PlayerFunc
        /// </summary>
        public void Think(Match match)
        {
            // Input or AI runs first, so any state it writes to _pThink is executed by the
            // dispatch below in the same frame.
            sub_D2DE_SetInput(match);
            // The timer counts frames down and stops at 0. The AI paths only think again once it
            // reads 0, so a larger value from sub_F346_CalcBonusFromInt means slower reactions.
            _timer--;
            if (_timer < 0) _timer = 0;

            // _pThink holds the current state, and each listed value runs the routine called in
            // its branch. 62276 is a state with no per-frame routine, and any other value throws,
            // so a new state needs a branch here.
            if (_pThink == 60282) sub_EB7A(match);
            else if (_pThink == 60428) sub_EC0C(match);
            else if (_pThink == 60758) sub_ED56_TackleCheckHit(match);
            else if (_pThink == 61560) sub_F078(match);
            else if (_pThink == 61970) sub_F212(match);
            else if (_pThink == 62096) sub_F290(match);
            else if (_pThink == 62178) sub_F2E2(match);
            else if (_pThink == 62260) sub_F334(match);
            else if (_pThink == 62268) sub_F33C(match);
            else if (_pThink == 62276) ;
            else throw new Exception();

            // After the state routine runs: undo steps into nearby opponents, execute one
            // animation opcode, reread the sprite origin, then apply the goalkeeper zone limit and
            // the token freeze in sub_FB6C.
            sub_D448_PreventMoveOnPlayers(match);
            ExecuteOpcode(match);
            sub_F6B8();
            sub_FB6C(match);
        }

        /// <summary>
        /// Sets up a team-wide animation around this player. Every teammate that is neither falling
        /// nor invisible becomes busy with its opcode index reset. This player alone gets the list
        /// 32 further on and velocity 5, and takes the ball if nobody holds it.
        /// </summary>
        public void sub_CEEA_InitGoalerAnim(Match match)
        {
            // A set Bit3_IsTeam1_IsElectrobounced selects PlayersTeam1, so this loop covers this
            // player's own team.
            Player[] players = match.PlayersTeam1;
            if (!Bit3_IsTeam1_IsElectrobounced)
                players = match.PlayersTeam2;
            foreach (Player player in players)
            {
                if (player.Bit4_IsFalling)
                    continue;
                if (player.Bit7_IsInvisible)
                    continue;
                int pOpcodesList = 24614;
                int velocity = 0;
                player.Bit0_IsBusy = true;
                player._opcodeIndex = 0;
                // & 4 keeps only bit 2 of the direction, so each affected player faces 0 or 4
                // before sub_F5A8 picks the list entry.
                player._dir &= 4;
                if (player == this)
                {
                    pOpcodesList += 32;
                    velocity = 5;
                    // Faces the opposite of its start direction, by flipping bit 2 with ^ 4.
                    player._dir = player._attributes._initialDir ^ 4;
                    if (match.EntityHoldingBall == null)
                        match.EntityHoldingBall = player;
                }
                player.sub_F5A8_SetOpcodesAndVelocityFromDir(pOpcodesList, velocity);
                // 62276 has no per-frame routine in Think, so the animation simply plays out.
                player._pThink = 62276;
            }
        }

        /// <summary>
        /// Decides each frame what controls the player. A paused clock walks everyone to a start
        /// spot. Each team's input player is driven by the joystick or by its AI, and all other
        /// players follow the support AI in sub_E076.
        /// </summary>
        private void sub_D2DE_SetInput(Match match)
        {
            if (match.Bit7_IsClockPaused)
            {
                // During a pause the walk is only reissued once the running action has ended and
                // the timer reads 0; the timer is then reloaded from int.
                if (Bit0_IsBusy) return;
                if (_timer != 0) return;
                sub_F346_CalcBonusFromInt();
                // In leg 2 players walk to the presentation slots saved by InitPresentationXY:
                // slots 0 to 8 for initialDir 0 and 9 to 17 otherwise, plus _index. In other legs
                // they return to _launchXY.
                if (match.Leg == 2)
                {
                    int firstSlot = 0;
                    if (_attributes._initialDir != 0) firstSlot = 9;
                    _targetXY = GetPresentationXY(firstSlot + _index);
                }
                else
                {
                    _targetXY = _launchXY;
                }
                // An invisible player, or one whose position and target are both off screen, is
                // placed directly on the target instead of walking there.
                if (!Bit7_IsInvisible)
                {
                    SetOnOffScreen(match);
                    if (Bit6_IsOffscreen)
                        if (!match.IsOnscreen(_targetXY))
                            _terrainXY = _targetXY;
                }
                else
                {
                    _terrainXY = _targetXY;
                }
                // Starts the walk at once. The state it sets is then run by Think's dispatch in
                // the same frame.
                sub_EB7A(match);
                return;
            }
            else if (this == match.PlayerHavingInputTeam1)
            {
                // The pickup check runs every frame for the input player, even while the timer is
                // above 0.
                sub_D520(match);
                // The joystick only controls the player while that side is human and the player is
                // on screen within a 16 margin. Otherwise the AI takes over, and it waits for the
                // timer to reach 0.
                if (!match.Bit0_IsComputerPlayer1 && IsOnscreen_Margin16(match.ScrollXY))
                {
                    sub_D724(match, match._input1);
                }
                else
                {
                    if (_timer != 0) return;
                    sub_D742_AII(match);
                }
            }
            else if (this == match.PlayerHavingInputTeam2)
            {
                sub_D520(match);
                if (!match.Bit1_IsComputerPlayer2 && IsOnscreen_Margin16(match.ScrollXY))
                {
                    sub_D724(match, match._input2);
                }
                else
                {
                    if (_timer != 0) return;
                    sub_D742_AII(match);
                }
            }
            else
            {
                // Players without input only think when the timer reaches 0.
                if (_timer != 0) return;
                sub_E076(match);
            }
        }

        /// <summary>
        // Prevent a player from going on another one
        /// </summary>
        private void sub_D448_PreventMoveOnPlayers(Match match)
        {
            // Runs only during play and for on-screen players. It only considers opponents in
            // contact range (30 or less) that are neither falling nor off screen.
            if (match.Bit7_IsClockPaused) return;
            if (Bit6_IsOffscreen) return;
            // A set Bit3 selects PlayersTeam2, which is the opposing team here.
            Player[] players = match.PlayersTeam2;
            if (!Bit3_IsTeam1_IsElectrobounced)
                players = match.PlayersTeam1;
            foreach (var player in players)
            {
                if (player.Bit4_IsFalling) continue;
                if (_distanceToOpposingPlayers[player._index] > 30) continue;
                if (player.Bit6_IsOffscreen) continue;
                sub_D4AC_PreventMoveOnPlayer(player);
            }
        }

        /// <summary>
        /// Undoes this frame's step on each axis where the step heads toward the other player. For
        /// example, velocity Y of +3 with the other player below moves this player back up by 3,
        /// while steps away from the other player are kept.
        /// </summary>
        private void sub_D4AC_PreventMoveOnPlayer(Player player)
        {
            if (Bit4_IsFalling)
            {
                // A falling player is frozen at opcode index 18 once its fall animation reaches
                // that index.
                if (_opcodeIndex >= 18)
                {
                    _velocityXY = Point.Empty;
                    _opcodeIndex = 18;
                }
            }

            DirBits dirBits = GetDirBitsToTargetBetter(player._terrainXY);
            if (_velocityXY.Y > 0)
            {
                if (dirBits.Bit1_IsDown)
                    _terrainXY.Y -= _velocityXY.Y;
            }
            else if (_velocityXY.Y < 0)
            {
                if (dirBits.Bit0_IsUp)
                    _terrainXY.Y -= _velocityXY.Y;
            }
            if (_velocityXY.X > 0)
            {
                if (dirBits.Bit3_IsRight)
                    _terrainXY.X -= _velocityXY.X;
            }
            else if (_velocityXY.X < 0)
            {
                if (dirBits.Bit2_IsLeft)
                    _terrainXY.X -= _velocityXY.X;
            }
        }

        /// <summary>
        /// Used by every player
        /// </summary>
        /// <param name="match"></param>
        private void sub_D520(Match match)
        {
            // A pickup needs a loose ball within 16, a player who is upright, not throwing and
            // visible, and a ball outside the score multiplier.
            if (match.EntityHoldingBall != null) return;
            if (Bit4_IsFalling) return;
            if (Bit2_IsThrowing) return;
            if (Bit7_IsInvisible) return;
            if (_distanceToBall > 16) return;
            if (match.Bit2_IsBallInScoreMultiplier) return;

            // In the goalkeeper dive state set by sub_EA62, the ball is blocked away instead of
            // caught.
            if (_pThink == 62260)
            {
                sub_D672(match);
                return;
            }

            Entity entity = match.EntityBall;
            // Only a jumping player can take a ball whose sprite index is above 2.
            if (entity._spriteIndex > 2 && !Bit1_IsJumping)
                return;

            // A live electrobounced ball thrown by the other side, with hits remaining and
            // sub_FC24 true, knocks this player down instead of being caught.
            if (entity.Bit3_IsTeam1_IsElectrobounced)
            {
                if (match._electrobouncedBallRemainingHits != 0)
                    if (sub_FC24(match))
                        if (_attributes._initialDir != match.PlayerThrower._attributes._initialDir)
                        {
                            sub_D632_HitByElectrobouncedBall(match);
                            return;
                        }
            }

            // The ball attaches with a carry list that depends on jumping, and its opcode index is
            // synced so both animations run in step.
            if (Bit1_IsJumping)
            {
                entity._pOpcodes = 21836;
            }
            else
            {
                entity._pOpcodes = 21896;
                // An idle, standing player who catches a moving ball also plays the catch
                // animation.
                if (!Bit0_IsBusy)
                    if (_velocityXY == Point.Empty)
                        if (entity._velocityXY != Point.Empty)
                        {
                            sub_F1B4(match);
                        }
            }

            entity._opcodeIndex = _opcodeIndex;
            match.EntityHoldingBall = this;
            // Catching a moving ball thrown by the other side counts as a save and clears the
            // ball's electrobounce flag.
            if (entity._velocityXY == Point.Empty)
                return;
            if (_attributes._initialDir == match.PlayerThrower._attributes._initialDir)
                return;
            _goalsSaved++;
            entity.Bit3_IsTeam1_IsElectrobounced = false;
        }

        /// <summary>
        /// Uses up one of the ball's remaining hits and takes tackle damage with the thrower as
        /// attacker. The player then turns to the ball's direction and falls with the same list and
        /// velocity 3 as a tackled player.
        /// </summary>
        private void sub_D632_HitByElectrobouncedBall(Match match)
        {
            match._electrobouncedBallRemainingHits--;
            _dir = match.EntityBall._dir;
            sub_EEFC_HitByTackle(match, match.PlayerThrower);
            _opcodeIndex = 0;
            Bit0_IsBusy = true;
            Bit4_IsFalling = true;
            _pThink = 62276;
            sub_F5A8_SetOpcodesAndVelocityFromDir(24294, 3);
        }

        /// <summary>
        /// Goalkeeper block: deflects the ball instead of holding it, and only a ball with sprite
        /// index 2 or less is blocked.
        /// </summary>
        private void sub_D672(Match match)
        {
            Entity entity = match.EntityBall;
            if (entity._spriteIndex > 2)
                return;

            if (entity.Bit3_IsTeam1_IsElectrobounced)
            {
                if (match._electrobouncedBallRemainingHits != 0 && match.PlayerThrower._attributes._initialDir != _attributes._initialDir)
                {
                    sub_D632_HitByElectrobouncedBall(match);
                    return;
                }
            }

            // Blocking a throw from the other side counts as a save and clears the ball's
            // electrobounce flag.
            if (match.PlayerThrower._attributes._initialDir != _attributes._initialDir)
            {
                _goalsSaved++;
                entity.Bit3_IsTeam1_IsElectrobounced = false;
            }
            entity._dir = Match.GetDirBallBlockedByGoal(_dir, _attributes._initialDir);
            // Ball speed is (thr / 2 | thr) / 2. For thr 150 this gives 75 | 150 = 223, then 111.
            match.SetBallSpeedFromThr((_attributes._thr / 2 | (_attributes._thr)) / 2);
            // The deflected ball gets velocity 8 along the direction that Match returns for this
            // keeper's facing and side.
            entity._velocityXY = Match.GetVelocityXYFromDir(entity._dir, 8);
            entity._pOpcodes = 21702;
            entity._opcodeIndex = 0;
        }

        /// <summary>
        /// Timer 1 drops to 0 later in the same Think call, so input is read again in the next
        /// frame.
        /// </summary>
        private void sub_D724(Match match, Input input)
        {
            _timer = 1;
            if (Bit0_IsBusy)
                return;
            // Input is ignored while an action is busy. Otherwise the state is reset and sub_F47E
            // turns the input into movement or an action.
            _pThink = 62276;
            sub_F47E(match, input);
        }

        /// <summary>
        /// AI for a team's input player when the side is computer controlled or the player is off
        /// screen. Without the ball it reacts to contact, plays goalkeeper, collects an item, or
        /// chases the ball or the opposing input player. With the ball it chooses between walking
        /// and throwing.
        /// </summary>
        private void sub_D742_AII(Match match)
        {
            if (Bit0_IsBusy) return;
            // Each decision draws a fresh random byte and sets a new think delay.
            _random = Game.myRandom.NextByte();
            sub_F346_CalcBonusFromInt();
            if (this != match.EntityHoldingBall)
                if (sub_E854(match))
                    return;
            // targetEntity becomes the other team's input player, the default opponent to chase or
            // avoid.
            Entity targetEntity = match.PlayerHavingInputTeam1;
            if (this == targetEntity)
                targetEntity = match.PlayerHavingInputTeam2;

            // Single AI
            if (this != match.EntityHoldingBall)
            {
                if (_attributes._pos == 0)
                {
                    sub_E61A_Goalkeeper(match);
                    return;
                }

                Entity item = this;
                // Off screen, the player simply heads for the ball.
                if (!item.IsOnscreen_Margin16(match.ScrollXY))
                {
                    targetEntity = match.EntityBall;
                }
                else
                {
                    Point vector;
                    // An item wins when one is reachable and the ball is no farther from it than
                    // this player is from the ball. sub_D97E_AII_Items has already set _targetXY
                    // to that item.
                    if (sub_D97E_AII_Items(match, new DirBits(), new DirBits(), out item) && match.EntityBall.CalcVector(_targetXY, out vector) <= _distanceToBall)
                    {
                        targetEntity = item;
                    }
                    else if (targetEntity != match.EntityHoldingBall)
                    {
                        if (!match.Bit2_IsBallInScoreMultiplier)
                        {
                            // The player chases the ball instead when the opponent is down, the
                            // halved aggression roll fails, or this player is at least as close to
                            // the ball as the opponent.
                            if (targetEntity.Bit4_IsFalling || _attributes._agr / 2 <= _random || _distanceToBall <= targetEntity.GetPlayer._distanceToBall)
                            {
                                targetEntity = match.EntityBall;
                            }
                        }
                    }

                    // A passed halved aggression roll turns the approach into a tackle or a jump
                    // toward the target.
                    if (_attributes._agr / 2 > _random)
                    {
                        sub_EA56(match, targetEntity);
                        return;
                    }
                }

                // Otherwise the player walks to the target's predicted position.
                _targetXY = sub_F364(targetEntity);
                sub_EB7A(match);
                return;
            }

            // Holding ball normal
            DirBits dirBits1;
            DirBits dirBits2;
            // With the ball, dirBits1 and dirBits2 are the directions blocked by the opposing
            // input player and by the nearest other opponent.
            sub_D902(match, targetEntity.GetPlayer, out dirBits1, out dirBits2);
            // A decision of -1 means undecided, 1 means walk to _targetXY, and 2 means pass or
            // shoot.
            int decision = -1;
            if (_attributes._pos == 0)
            {
                decision = 2;
            }
            else
            {
                // If sub_DCCC starts one of its special throws, the decision ends there.
                if (sub_DCCC(match, dirBits1, dirBits2)) return;
                // An upright opposing input player within 64 of the ball forces an immediate pass
                // or shot.
                if (!targetEntity.Bit4_IsFalling && targetEntity.GetPlayer._distanceToBall <= 64)
                {
                    decision = 2;
                }
                else
                {
                    // The item chance is int, halved for positions above 2. With int 160, a pos 3
                    // player goes for an item when _random is below 80.
                    int itemChance = _attributes._int;
                    if (_attributes._pos > 2)
                        itemChance /= 2;
                    if (itemChance > _random)
                    {
                        Entity ent;
                        if (sub_D97E_AII_Items(match, dirBits1, dirBits2, out ent))
                        {
                            decision = 1;
                        }
                    }
                    if (decision == -1)
                    {
                        // Advancing: until the player has passed the zone center, target Y moves
                        // halfway toward zoneXY1.Y for initialDir 0, or toward zoneXY2.Y
                        // otherwise. Once past the center, the player passes or shoots.
                        if (_attributes._initialDir == 0)
                        {
                            if (_terrainXY.Y > _zoneCenterXY.Y)
                                _targetXY.Y = (_terrainXY.Y + _zoneXY1.Y) / 2;
                            else
                                decision = 2;
                        }
                        else
                        {
                            if (_terrainXY.Y >= _zoneCenterXY.Y)
                                decision = 2;
                            else
                                _targetXY.Y = (_terrainXY.Y + _zoneXY2.Y) / 2;
                        }
                        if (decision == -1)
                        {
                            DirBits dirBitsToTarget;
                            // Bit 3 of _random picks which side is tried first. If even the final
                            // fallback is a blocked direction, the carrier passes instead.
                            if (((_random >> 3) & 1) == 1)
                            {
                                dirBitsToTarget = sub_DA86(dirBits1, dirBits2);
                                if ((dirBits1.Data == dirBitsToTarget.Data) || (dirBits2.Data == dirBitsToTarget.Data))
                                    decision = 2;
                                else
                                    decision = 1;
                            }
                            else
                            {
                                dirBitsToTarget = sub_DB32(dirBits1, dirBits2);
                                if ((dirBits1.Data == dirBitsToTarget.Data) || (dirBits2.Data == dirBitsToTarget.Data))
                                    decision = 2;
                                else
                                    decision = 1;
                            }
                        }
                    }
                }
            }
            // Positions 0 to 2 look for a pass through sub_DBE8; higher positions use the shooting
            // logic in sub_DF2E.
            if (decision == 1)
                sub_EB7A(match);
            else if (decision == 2)
                if (_attributes._pos < 3)
                    sub_DBE8(match, dirBits1, dirBits2);
                else
                    sub_DF2E(match, targetEntity.GetPlayer);
            else
                throw new Exception();
        }

        /// <summary>
        /// Get DirectionBits for the 2 players have the ball
        /// </summary>
        private void sub_D902(Match match, Player opponent, out DirBits dirBits1, out DirBits dirBits2)
        {
            // A set Bit3 selects PlayersTeam2, so this scan covers opponents.
            Player[] players = match.PlayersTeam1;
            if (Bit3_IsTeam1_IsElectrobounced) players = match.PlayersTeam2;

            Point pos;
            // A falling opponent blocks nothing, so an empty DirBits is used.
            if (!opponent.Bit4_IsFalling)
            {
                pos = sub_F364(opponent);
                dirBits1 = GetDirBitsToTargetBetter(pos);
            }
            else
                dirBits1 = new DirBits();

            // The search starts at twice int and tightens to each closer opponent found.
            int bestDistance = sub_DE7E_CalcSearchDistanceFromInt();
            Player bestMatch = null;
            foreach (Player player in players)
            {
                // Strict < means that on equal distances the later player in the array is chosen.
                // The starting limit is twice the intelligence, so farther opponents are ignored.
                if (bestDistance < player._distanceToBall)
                    continue;
                if (player == opponent)
                    continue;
                if (player.Bit4_IsFalling)
                    continue;
                bestMatch = player;
                bestDistance = player._distanceToBall;
            }

            if (bestMatch != null)
            {
                pos = sub_F364(bestMatch);
                dirBits2 = GetDirBitsToTargetBetter(pos);
            }
            else
                dirBits2 = new DirBits();

            // Both results are also stored on Match, where sub_DF2E and sub_EF7C read them later
            // in the same decision.
            match._dirBitsA = dirBits1;
            match._dirBitsB = dirBits2;
        }

        /// <summary>
        /// Tries the items in a fixed order (two tokens, the equipment, then four coin piles) and
        /// stops at the first reachable one. On false, entity is left at the last item tried, and
        /// callers ignore it.
        /// </summary>
        private bool sub_D97E_AII_Items(Match match, DirBits dirBits1, DirBits dirBits2, out Entity entity)
        {
            entity = match.EntityItemToken1;
            if (sub_D9DC_AII(match, dirBits1, dirBits2, match.EntityItemToken1)) return true;
            entity = match.EntityItemToken2;
            if (sub_D9DC_AII(match, dirBits1, dirBits2, match.EntityItemToken2)) return true;
            entity = match.EntityItemEquipment;
            if (sub_D9DC_AII(match, dirBits1, dirBits2, match.EntityItemEquipment)) return true;
            entity = match.EntityItemCoins1;
            if (sub_D9DC_AII(match, dirBits1, dirBits2, match.EntityItemCoins1)) return true;
            entity = match.EntityItemCoins2;
            if (sub_D9DC_AII(match, dirBits1, dirBits2, match.EntityItemCoins2)) return true;
            entity = match.EntityItemCoins3;
            if (sub_D9DC_AII(match, dirBits1, dirBits2, match.EntityItemCoins3)) return true;
            entity = match.EntityItemCoins4;
            if (sub_D9DC_AII(match, dirBits1, dirBits2, match.EntityItemCoins4)) return true;
            return false;
        }

        /// <summary>
        /// An item is reachable when it is on screen, visible, and its direction differs from both
        /// blocked directions. On success its position becomes _targetXY as a side effect.
        /// </summary>
        private bool sub_D9DC_AII(Match match, DirBits dirBits1, DirBits dirBits2, Entity item)
        {
            item.SetOnOffScreen(match);
            if (item.Bit6_IsOffscreen) return false;
            if (item.Bit7_IsInvisible) return false;
            DirBits dirBitsToItem = GetDirBitsToTargetBetter(item._terrainXY);
            if (dirBits1.Data == dirBitsToItem.Data) return false;
            if (dirBits2.Data == dirBitsToItem.Data) return false;
            _targetXY = item._terrainXY;
            return true;
        }

        /// <summary>
        /// Wing candidate: clamps X into the zone, pushes X ≤ 96 out to 56 and X ≥ 544 out to 584,
        /// clamps again and stores the result as target X. For example, X 90 in a zone from 40 to
        /// 300 becomes 56, while X 200 stays 200.
        /// </summary>
        private DirBits sub_DA20()
        {
            Point xy = _terrainXY;
            sub_E41A(ref xy);
            if (xy.X <= 96)
                xy.X = 56;
            else if (xy.X >= 544)
                xy.X = 584;
            sub_E41A(ref xy);
            _targetXY.X = xy.X;
            xy.Y = _targetXY.Y;
            return GetDirBitsToTargetBetter(xy);
        }

        /// <summary>
        /// Candidate halfway toward the zone's left edge: X 200 with zoneXY1.X 100 gives 150.
        /// Returns the direction to that X at the current target Y.
        /// </summary>
        private DirBits sub_DA56()
        {
            Point xy = Point.Empty;
            xy.X = (_terrainXY.X + _zoneXY1.X) / 2;
            _targetXY.X = xy.X;
            xy.Y = _targetXY.Y;
            return GetDirBitsToTargetBetter(xy);
        }

        /// <summary>
        /// Same as sub_DA56, but toward the zone's right edge, zoneXY2.X.
        /// </summary>
        private DirBits sub_DA6E()
        {
            Point xy = Point.Empty;
            xy.X = (_terrainXY.X + _zoneXY2.X) / 2;
            _targetXY.X = xy.X;
            xy.Y = _targetXY.Y;
            return GetDirBitsToTargetBetter(xy);
        }

        /// <summary>
        /// Returns the first candidate whose direction is not blocked. It tries wing, left and
        /// right at the current target Y; then left and right with Y halfway to the zone center;
        /// then left with Y halfway to the edge opposite the advance; finally right, accepted even
        /// if blocked. Each try overwrites _targetXY, so the target left behind matches the
        /// returned direction.
        /// </summary>
        private DirBits sub_DA86(DirBits dirBits1, DirBits dirBits2)
        {
            DirBits candidate;
            candidate = sub_DA20();
            if (dirBits1.Data != candidate.Data)
                if (dirBits2.Data != candidate.Data)
                    return candidate;
            candidate = sub_DA56();
            if (dirBits1.Data != candidate.Data)
                if (dirBits2.Data != candidate.Data)
                    return candidate;
            candidate = sub_DA6E();
            if (dirBits1.Data != candidate.Data)
                if (dirBits2.Data != candidate.Data)
                    return candidate;

            _targetXY.Y = (_terrainXY.Y + _zoneCenterXY.Y) / 2;
            candidate = sub_DA56();
            if (dirBits1.Data != candidate.Data)
                if (dirBits2.Data != candidate.Data)
                    return candidate;
            candidate = sub_DA6E();
            if (dirBits1.Data != candidate.Data)
                if (dirBits2.Data != candidate.Data)
                    return candidate;

            if (_attributes._initialDir == 0)
                _targetXY.Y = (_terrainXY.Y + _zoneXY2.Y) / 2;
            else
                _targetXY.Y = (_terrainXY.Y + _zoneXY1.Y) / 2;
            candidate = sub_DA56();
            if (dirBits1.Data != candidate.Data)
                if (dirBits2.Data != candidate.Data)
                    return candidate;
            return sub_DA6E();
        }

        /// <summary>
        /// Mirror of sub_DA86: at each step it tries the right-edge candidate before the left one,
        /// and ends on the left candidate.
        /// </summary>
        private DirBits sub_DB32(DirBits dirBits1, DirBits dirBits2)
        {
            DirBits candidate;
            candidate = sub_DA20();
            if (dirBits1.Data != candidate.Data)
                if (dirBits2.Data != candidate.Data)
                    return candidate;
            candidate = sub_DA6E();
            if (dirBits1.Data != candidate.Data)
                if (dirBits2.Data != candidate.Data)
                    return candidate;
            candidate = sub_DA56();
            if (dirBits1.Data != candidate.Data)
                if (dirBits2.Data != candidate.Data)
                    return candidate;

            _targetXY.Y = (_terrainXY.Y + _zoneCenterXY.Y) / 2;
            candidate = sub_DA6E();
            if (dirBits1.Data != candidate.Data)
                if (dirBits2.Data != candidate.Data)
                    return candidate;
            candidate = sub_DA56();
            if (dirBits1.Data != candidate.Data)
                if (dirBits2.Data != candidate.Data)
                    return candidate;

            if (_attributes._initialDir == 0)
                _targetXY.Y = (_terrainXY.Y + _zoneXY2.Y) / 2;
            else
                _targetXY.Y = (_terrainXY.Y + _zoneXY1.Y) / 2;
            candidate = sub_DA6E();
            if (dirBits1.Data != candidate.Data) 
                if (dirBits2.Data != candidate.Data)
                    return candidate;
            return sub_DA56();
        }

        /// <summary>
        /// Pass selection for positions 0 to 2. It finds the nearest open teammate within twice
        /// int, preferring teammates further forward, and throws to that teammate's predicted
        /// position. If none qualifies, it throws at goal through sub_EF7C.
        /// </summary>
        private void sub_DBE8(Match match, DirBits dirBits1, DirBits dirBits2)
        {
            // An electrobounced ball clears both blocked directions, so every lane counts as open.
            if (match.EntityBall.Bit3_IsTeam1_IsElectrobounced)
            {
                dirBits1.Reset();
                dirBits2.Reset();
            }

            int bestDistance = sub_DE7E_CalcSearchDistanceFromInt();
            Player bestMatch = null;
            // The minimum receiver position starts at own pos + 1, or 2 for a goalkeeper. Each
            // empty scan lowers it by one, and the loop stops after a scan below own pos or on
            // reaching 0. So pos 2 scans ≥ 3, ≥ 2, ≥ 1; pos 1 scans ≥ 2, ≥ 1; a goalkeeper scans ≥
            // 2, ≥ 1.
            int newPosIndex = _attributes._pos;
            if (_attributes._pos == 0)
            {
                newPosIndex = 2;
            }
            else
            {
                newPosIndex++;
            }
            while (true)
            {
                Player[] players = match.PlayersTeam1;
                if (!Bit3_IsTeam1_IsElectrobounced)
                    players = match.PlayersTeam2;
                foreach (var player in players)
                {
                    if (player.Bit4_IsFalling)
                        continue;
                    if (newPosIndex > player._attributes._pos)
                        continue;
                    if (this == player)
                        continue;

                    // Check distance from current player and the other player
                    if (!player.sub_E05C(this, dirBits1, dirBits2))
                        continue;

                    // Ties go to the later teammate, because only a strictly larger distance is
                    // skipped.
                    if (bestDistance < player._distanceToBall)
                        continue;
                    bestDistance = player._distanceToBall;
                    bestMatch = player;
                }
                if (bestMatch != null || newPosIndex < _attributes._pos)
                {
                    break;
                }
                else
                {
                    newPosIndex--;
                    if (newPosIndex == 0)
                        break;
                }
            }

            if (bestMatch != null)
            {
                _targetXY = sub_F364(bestMatch);
                // When thr × 2 exceeds the receiver's distance to the ball, sub_EFFC throws with
                // the button released; a goalkeeper uses it only for a pos 1 receiver. Otherwise
                // the button is held, and sub_F078 then picks the other ball list at release. For
                // example, thr 100 against distance 150 gives 200 > 150, so the button is
                // released.
                if ((_attributes._pos != 0 || bestMatch._attributes._pos == 1) && (_attributes._thr * 2 > bestMatch._distanceToBall))
                    sub_EFFC(match);
                else
                    sub_EFD8(match);
            }
            else
                sub_EF7C(match);
        }

        /// <summary>
        /// Special throws for a ball carrier; returns true once one has started. Positions are
        /// compared with fixed field coordinates. A throw only goes where neither blocked direction
        /// points, unless the ball is electrobounced.
        /// </summary>
        private bool sub_DCCC(Match match, DirBits dirBits1, DirBits dirBits2)
        {
            int multiplier;
            // Reads the multiplier of this player's own side; the first check only applies while
            // it is not 2.
            if (Bit3_IsTeam1_IsElectrobounced)
                multiplier = match.ScoreMultipliers._team1;
            else
                multiplier = match.ScoreMultipliers._team2;

            if (multiplier != 2)
            {
                // Near the side edges the carrier throws straight toward Y 576 along its own X.
                // That applies for X 48 to 64 with Y outside 576 to 640, or X 576 to 592 with Y
                // outside 512 to 576.
                if ((_terrainXY.X >= 48 && _terrainXY.X <= 64 && (_terrainXY.Y > 640 || _terrainXY.Y < 576))
                    || (_terrainXY.X >= 576 && _terrainXY.X <= 592 && (_terrainXY.Y > 576 || _terrainXY.Y < 512)))
                {
                    _targetXY.X = _terrainXY.X;
                    _targetXY.Y = 576;
                    DirBits dirBits = GetDirBitsToTargetBetter(_targetXY);
                    if (match.EntityBall.Bit3_IsTeam1_IsElectrobounced || (dirBits.Data != dirBits1.Data && dirBits.Data != dirBits2.Data))
                    {
                        sub_EFFC(match);
                        return true;
                    }
                }
            }
            // The limits 213 and 426 split the 0 to 639 width into thirds. From an outer third,
            // the carrier aims at that side's fixed point: (32, 464) on the left or (608, 688) on
            // the right.
            if (_terrainXY.X <= 213 || _terrainXY.X > 426)
            {
                if (_terrainXY.X <= 213)
                {
                    _targetXY = new Point(32, 464);
                }
                else if (_terrainXY.X > 426)
                {
                    _targetXY = new Point(608, 688);
                }
                DirBits dirBits = GetDirBitsToTargetBetter(_targetXY);
                if (match.EntityBall.Bit3_IsTeam1_IsElectrobounced || (dirBits.Data != dirBits1.Data && dirBits.Data != dirBits2.Data))
                {
                    int dir = GetDirFromDirBits(dirBits);
                    bool shouldThrow;
                    // Only certain headings count: directions 7 or 1 for initialDir 0, and 3 or 5
                    // otherwise. The throw is made with the button held.
                    if (_attributes._initialDir == 0)
                        shouldThrow = dir == 7 || dir == 1;
                    else
                        shouldThrow = dir == 3 || dir == 5;
                    if (shouldThrow)
                    {
                        sub_EFD8(match);
                        return true;
                    }
                }
            }

            if (!match.EntityBall.Bit3_IsTeam1_IsElectrobounced)
            {
                // Throwing at an electrobounce needs a passed halved aggression roll and a ball
                // that is not already electrobounced. The left bounce is tried before the right.
                if ((_attributes._agr / 2) > _random)
                {
                    if (sub_DE30(match, match.Electrobounces.EntityLeft, dirBits1, dirBits2)
                        || sub_DE30(match, match.Electrobounces.EntityRight, dirBits1, dirBits2))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Targets an electrobounce within a box distance of 106, unless its direction is blocked
        /// or is 0 or 4. It then throws at it with the button released.
        /// </summary>
        private bool sub_DE30(Match match, Entity electrobounce, DirBits dirBits1, DirBits dirBits2)
        {
            if (CalcBoxDistance(electrobounce._terrainXY, 106) > 106) return false;
            _targetXY = electrobounce._terrainXY;
            DirBits dirBits = GetDirBitsToTargetBetter(_targetXY);
            if (dirBits.Data == dirBits1.Data || dirBits.Data == dirBits2.Data) return false;
            int dir = GetDirFromDirBits(dirBits);
            if (dir == 0 || dir == 4)
                return false;
            sub_EFFC(match);
            return true;
        }

        /// <summary>
        /// CalcAdaptedInt
        /// </summary>
        public int sub_DE7E_CalcSearchDistanceFromInt()
        {
            // Search radius for receivers and marked opponents: int 120 gives 240.
            return _attributes._int * 2;
        }

        /// <summary>
        /// ComputeSpdBonus
        /// </summary>
        public int sub_DE88_CalcBonusFromSpd()
        {
            // Selects a byte from a per-speed table. The index is (spd - 100) / 10, so spd 160
            // reads entry 6 after 0x562. The result is used as the jump window (_bonusFromSpd)
            // and, multiplied by 6 or 8, as a reach distance.
            int index = (_attributes._spd - 100) / 10;
            int address = 0x562 + index; // 1378
            return ExtensionByte.ReadByte(Game.AtariDisk, Game.AtariRamToDisk(address));
        }

        private Point sub_DEA4_SetInputToGoal(Match match)
        {
            // Also sets the team input's left or right flag, then clears both when the halved int
            // roll fails. sub_F078 reads these flags at release to add sideways velocity.
            Input input;
            if (Bit3_IsTeam1_IsElectrobounced) input = match._input1;
            else input = match._input2;

            // The X aims 16 beyond 320 on the side away from the player, and a player at exactly
            // 320 picks 272 or 368 from bit 6 of _random. The Y is the goal line of the far end.
            int targetX = 320;
            if (targetX < _terrainXY.X)
            {
                targetX -= 16;
                input.Bit2_IsLeft = true;
            }
            else if (targetX > _terrainXY.X)
            {
                targetX += 16;
                input.Bit3_IsRight = true;
            }
            else
            {
                if (((_random >> 6) & 1) == 0)
                {
                    targetX = 272;
                    input.Bit2_IsLeft = true;
                }
                else
                {
                    targetX = 368;
                    input.Bit3_IsRight = true;
                }
            }

            int targetY;
            // The aim Y is 0 for initialDir 0 and 1152 otherwise.
            if (_attributes._initialDir == 0)
                targetY = 0;
            else
                targetY = 1152;

            if ((_attributes._int / 2) <= _random)
            {
                input.Bit2_IsLeft = false;
                input.Bit3_IsRight = false;
            }

            return new Point(targetX, targetY);
        }

        /// <summary>
        /// Shooting logic for positions 3 and up; if the ball is electrobounced, it shoots at once
        /// through sub_EF50. When the goal direction equals the main blocked one or has no up or
        /// down part, it first tries a repositioning walk. It then tries a pass to a pos 3 or
        /// higher teammate, then to pos 2, and otherwise shoots anyway.
        /// </summary>
        private void sub_DF2E(Match match, Player player)
        {
            if (!match.EntityBall.Bit3_IsTeam1_IsElectrobounced)
            {
                Point targetXY = sub_DEA4_SetInputToGoal(match);
                DirBits dirBitsToGoal = GetDirBitsToTargetBetter(targetXY);
                if (dirBitsToGoal.Data == match._dirBitsA.Data || !dirBitsToGoal.Bit0_IsUp && !dirBitsToGoal.Bit1_IsDown)
                {
                    Point xy;
                    DirBits dirBits;
                    // Repositioning is only tried when the main opponent is down or more than 64
                    // from the ball. The spot comes from the position table through sub_E382 and
                    // is used if its direction is non-empty and unblocked.
                    if (player.Bit4_IsFalling || player._distanceToBall > 64)
                    {
                        xy = _terrainXY;
                        sub_E382(this, ref xy);
                        _targetXY = xy;
                        dirBits = GetDirBitsToTargetBetter(_targetXY);
                        if (dirBits.Data != 0)
                        {
                            if (dirBits.Data != match._dirBitsA.Data && dirBits.Data != match._dirBitsB.Data)
                            {
                                sub_EB7A(match);
                                return;
                            }
                        }
                    }

                    int bestDistance = sub_DE7E_CalcSearchDistanceFromInt();
                    Player bestMatch = null;
                    // Receivers of pos 3 and higher are searched first, then pos 2. bestDistance
                    // carries over between passes, but a match ends the loop.
                    int pos = 3;
                    while (true)
                    {
                        Player[] players = match.PlayersTeam1;
                        if (!Bit3_IsTeam1_IsElectrobounced)
                            players = match.PlayersTeam2;
                        for (int i = 0; i < players.Length; i++)
                        {
                            var teammate = players[i];
                            if (pos > teammate._attributes._pos)
                                continue;
                            if (teammate.Bit4_IsFalling)
                                continue;
                            if (this == teammate)
                                continue;
                            if (!teammate.sub_E05C(this, match._dirBitsA, match._dirBitsB))
                                continue;
                            if (bestDistance < teammate._distanceToBall)
                                continue;
                            bestDistance = teammate._distanceToBall;
                            bestMatch = teammate;
                        }
                        if (bestMatch != null)
                        {
                            break;
                        }
                        if (pos == 2)
                        {
                            break;
                        }
                        pos = 2;
                    }

                    if (bestMatch != null)
                    {
                        _targetXY = sub_F364(bestMatch);
                        // Same throw choice as in sub_DBE8: the button is released when thr × 2
                        // exceeds the receiver's distance to the ball.
                        if (_attributes._thr * 2 > bestMatch._distanceToBall)
                            sub_EFFC(match);
                        else
                            sub_EFD8(match);
                        return;
                    }
                }
            }
            sub_EF50(match);
        }

        /// <summary>
        /// Runs on the candidate receiver, with the passer as argument. The passer's direction to
        /// this receiver's predicted position, predicted with the passer's int, must differ from
        /// both blocked directions.
        /// </summary>
        private bool sub_E05C(Player player, DirBits dirBits1, DirBits dirBits2)
        {
            Point targetXY = player.sub_F364(this);
            DirBits dirBits = player.GetDirBitsToTargetBetter(targetXY);
            if (dirBits.Data == dirBits1.Data || dirBits.Data == dirBits2.Data) return false;

            return true;
        }

        /// <summary>
        /// Support AI for players without input. It reacts to contact, runs the goalkeeper
        /// positioning for pos 0, or marks a nearby opponent on an aggression roll. Failing those,
        /// it takes a spot relative to its own team's input player.
        /// </summary>
        private void sub_E076(Match match)
        {
            if (Bit0_IsBusy) return;
            _random = Game.myRandom.NextByte();
            sub_F346_CalcBonusFromInt();
            if (sub_E854(match)) return;
            if (_attributes._pos == 0)
            {
                sub_E456(match);
                return;
            }

            Point targetXY = Point.Empty;
            Player player;
            if (!Bit6_IsOffscreen)
            {
                // Marking needs the player on screen and a passed halved aggression roll. The
                // target is the nearest opponent whose predicted position lies inside this
                // player's zone.
                if ((_attributes._agr / 2) > _random)
                {
                    player = sub_E188(match);
                    if (player != null)
                    {
                        targetXY = sub_F364(player);
                    }
                }
            }
            // Point.Empty doubles as "no target chosen", so each later branch only runs while
            // nothing earlier has set a point.
            if (targetXY.IsEmpty)
            {
                // A set Bit3 selects PlayersTeam1's input player, so the reference is the input
                // player of this player's own team.
                player = match.PlayerHavingInputTeam1;
                if (!Bit3_IsTeam1_IsElectrobounced)
                    player = match.PlayerHavingInputTeam2;
                Entity ball = match.EntityBall;
                Point nextXY = new Point(ball._terrainXY.X + ball._velocityXY.X, ball._terrainXY.Y + ball._velocityXY.Y);
                if (player.Bit4_IsFalling)
                {
                    // When the reference player is falling with sprite 94 and the ball's next
                    // position lies in this zone's Y band, the player heads for that next
                    // position.
                    if (player._spriteIndex == 94 && nextXY.Y >= _zoneXY1.Y && nextXY.Y <= _zoneXY2.Y)
                        targetXY = nextXY;
                }
                if (targetXY.IsEmpty)
                {
                    nextXY = new Point(player._terrainXY.X + player._velocityXY.X, player._terrainXY.Y + player._velocityXY.Y);
                    // When both players are at pos 3 or higher, the position table is used,
                    // relative to the reference player's next position.
                    if (player._attributes._pos >= 3 && _attributes._pos >= 3)
                    {
                        targetXY = nextXY;
                        sub_E382(player, ref targetXY);
                    }
                }
                if (targetXY.IsEmpty)
                {
                    targetXY = nextXY;
                    // Pos 1 may switch the reference to the team's first player (sub_E218) and
                    // then offsets from it with sub_E2B8. Other positions use sub_E246 when the
                    // reference X is strictly inside the zone, and sub_E2B8 otherwise.
                    if (_attributes._pos == 1)
                    {
                        sub_E218(match, ref player, ref targetXY);
                        sub_E2B8(player, ref targetXY);
                    }
                    else
                    {
                        if (targetXY.X > _zoneXY1.X && targetXY.X < _zoneXY2.X)
                        {
                            sub_E246(player, ref targetXY);
                        }
                        else
                            sub_E2B8(player, ref targetXY);
                    }
                }
            }
            // Reaching this point with Point.Empty means no branch produced a target.
            if (targetXY.IsEmpty)
                throw new Exception();
            _targetXY = targetXY;
            sub_EB7A(match);
        }

        /// <summary>
        /// Finds the nearest opponent, by _distanceToOpposingPlayers, that is upright, on screen,
        /// predicted to be inside this zone, and closer than twice int. Equal distances are
        /// skipped, so the first of equally near opponents wins.
        /// </summary>
        private Player sub_E188(Match match)
        {
            Player[] players = match.PlayersTeam1;
            if (Bit3_IsTeam1_IsElectrobounced)
                players = match.PlayersTeam2;
            int bestDistance = sub_DE7E_CalcSearchDistanceFromInt();
            Player bestMatch = null;
            foreach (var player in players)
            {
                if (player.Bit4_IsFalling)
                    continue;
                if (player.Bit6_IsOffscreen)
                    continue;
                Point targetXY = sub_F364(player);
                if (!sub_E1F2(targetXY))
                    continue;
                if (bestDistance <= _distanceToOpposingPlayers[player._index])
                    continue;
                bestMatch = player;
                bestDistance = _distanceToOpposingPlayers[player._index];
            }
            return bestMatch;
        }

        /// <summary>
        /// Inclusive test of a point against the zone rectangle.
        /// </summary>
        private bool sub_E1F2(Point targetXY)
        {
            if (targetXY.X >= _zoneXY1.X && targetXY.X <= _zoneXY2.X)
                if (targetXY.Y >= _zoneXY1.Y && targetXY.Y <= _zoneXY2.Y)
                    return true;
            return false;
        }

        /// <summary>
        /// Only when the reference has pos 2 or higher does this switch the reference to element 0
        /// of this player's own team, with the target set to that player's next position.
        /// </summary>
        private void sub_E218(Match match, ref Player player, ref Point targetXY)
        {
            if (player._attributes._pos < 2)
                return;
            player = match.PlayersTeam1[0];
            if (!Bit3_IsTeam1_IsElectrobounced)
                player = match.PlayersTeam2[0];
            targetXY.X = player._terrainXY.X + player._velocityXY.X;
            targetXY.Y = player._terrainXY.Y + player._velocityXY.Y;
        }

        /// <summary>
        /// Averages target Y with a zone edge or with the zone center, then clamps it. The choice
        /// depends on whether the reference's position, capped at 3, is above this player's, on the
        /// side, and on the half of the zone Y lies in. Example: initialDir 0, reference pos 3
        /// against own pos 2, Y 700 past center 600, zoneXY2.Y 800, giving (700 + 800) / 2 = 750.
        /// </summary>
        private void sub_E246(Player player, ref Point targetXY)
        {
            int pos = player._attributes._pos;
            if (pos >= 4)
                pos = 3;
            if (pos > _attributes._pos)
            {
                if (_attributes._initialDir == 0) if (targetXY.Y >= _zoneCenterXY.Y) targetXY.Y += _zoneXY2.Y; else targetXY.Y += _zoneCenterXY.Y;
                else { if (targetXY.Y <= _zoneCenterXY.Y) targetXY.Y += _zoneXY1.Y; else targetXY.Y += _zoneCenterXY.Y; }
            }
            else
            {
                if (_attributes._initialDir == 0) if (targetXY.Y <= _zoneCenterXY.Y) targetXY.Y += _zoneXY1.Y; else targetXY.Y += _zoneCenterXY.Y;
                else { if (targetXY.Y >= _zoneCenterXY.Y) targetXY.Y += _zoneXY2.Y; else targetXY.Y += _zoneCenterXY.Y; }
            }
            targetXY.Y /= 2;
            sub_E438(ref targetXY);
        }

        /// <summary>
        /// Moves target X halfway to the zone center. Then it either shifts Y by the horizontal gap
        /// to the reference (negated in two cases) and pulls the point into the zone with sub_E344,
        /// or copies the reference's next Y and clamps it. Which applies depends on the capped
        /// position comparison, the side and the zone half Y lies in.
        /// </summary>
        private void sub_E2B8(Player player, ref Point targetXY)
        {
            sub_E338(ref targetXY);
            // diff is measured after X has been moved, so it is the gap from the adjusted X.
            int diff = Math.Abs(targetXY.X - player._terrainXY.X);
            int newPosIndex = player._attributes._pos;
            if (newPosIndex >= 4)
                newPosIndex = 3;
            int yFromPlayer;
            if (newPosIndex <= _attributes._pos)
            {
                if (_attributes._initialDir == 0)
                {
                    if (targetXY.Y >= _zoneCenterXY.Y)
                    {
                        diff = -diff;
                        yFromPlayer = 0;
                    }
                    else
                        yFromPlayer = 1;
                }
                else
                {
                    if (targetXY.Y <= _zoneCenterXY.Y)
                        yFromPlayer = 0;
                    else
                        yFromPlayer = 1;
                }
            }
            else
            {
                if (_attributes._initialDir == 0)
                {
                    if (targetXY.Y <= _zoneCenterXY.Y)
                        yFromPlayer = 0;
                    else
                        yFromPlayer = 1;
                }
                else
                {
                    if (targetXY.Y >= _zoneCenterXY.Y)
                    {
                        diff = -diff;
                        yFromPlayer = 0;
                    }
                    else
                        yFromPlayer = 1;
                }
            }
            if (yFromPlayer == 0)
            {
                targetXY.Y += diff;
                sub_E344(ref targetXY);
            }
            else
            {
                targetXY.Y = player._terrainXY.Y + player._velocityXY.Y;
                sub_E438(ref targetXY);
            }
        }

        /// <summary>
        /// X 100 with zone center X 300 becomes 200, then is clamped to the zone.
        /// </summary>
        private void sub_E338(ref Point targetXY)
        {
            targetXY.X = (targetXY.X + _zoneCenterXY.X) / 2;
            sub_E41A(ref targetXY);
        }

        /// <summary>
        /// A Y outside the zone band is clamped, and X moves toward the zone center by the
        /// overshoot. Example: zone Y 100 to 500, center X 300, point (200, 560). Y becomes 500,
        /// and X becomes 200 + 60 = 260 before the X clamp.
        /// </summary>
        private void sub_E344(ref Point targetXY)
        {
            int boundY;
            if (targetXY.Y < _zoneXY1.Y)
                boundY = _zoneXY1.Y;
            else
            {
                if (targetXY.Y <= _zoneXY2.Y)
                {
                    return;
                }
                boundY = _zoneXY2.Y;
            }
            int cut = targetXY.Y;
            targetXY.Y = boundY;
            cut = Math.Abs(cut - targetXY.Y);
            if (targetXY.X <= _zoneCenterXY.X)
                targetXY.X += cut;
            else
                targetXY.X -= cut;
            sub_E41A(ref targetXY);
        }

        /// <summary>
        /// Position table lookup. The point is mirrored into the left half (X ≥ 320 becomes 639 −
        /// X) and, for initialDir other than 0, flipped vertically (1151 − Y), so one table serves
        /// both sides.
        /// </summary>
        private void sub_E382(Player player, ref Point targetXY)
        {
            if (targetXY.X >= 320)
                targetXY.X = 639 - targetXY.X;
            if (_attributes._initialDir != 0)
                targetXY.Y = 1151 - targetXY.Y;
            // A normalised Y of 208 or more lies outside the table. In that case the offset rule
            // of sub_E2B8, applied to the reference's next position, is used instead.
            if (targetXY.Y >= 208)
            {
                targetXY.X = player._terrainXY.X + player._velocityXY.X;
                targetXY.Y = player._terrainXY.Y + player._velocityXY.Y;
                sub_E2B8(player, ref targetXY);
            }
            else
            {
                // The table is a grid of 32-pixel cells with 4 bytes per cell (an X word and a Y
                // word) and 36 bytes, i.e. 9 cells, per row. For example, (100, 150) gives column
                // 2 and row 3, so offset 8 + 108 = 116. Coordinates below 32 truncate toward zero
                // and land in cell 0.
                int columnOffset = targetXY.X;
                int rowOffset = targetXY.Y;
                columnOffset -= 32;
                rowOffset -= 32;
                columnOffset /= 32;
                rowOffset /= 32;
                columnOffset *= 4;
                rowOffset *= 36;
                // Pos 4 reads one table, and every other position reads the other.
                int address = 0x2EE4;
                if (_attributes._pos != 4)
                    address = 0x2E0C;
                address += columnOffset + rowOffset;
                targetXY.X = ExtensionByte.ReadWord(Game.AtariDisk, Game.AtariRamToDisk(address));
                targetXY.Y = ExtensionByte.ReadWord(Game.AtariDisk, Game.AtariRamToDisk(address + 2));
                // The result is mirrored back using the reference player's X and this player's
                // side, then clamped into the zone horizontally.
                if (player._terrainXY.X >= 320)
                    targetXY.X = 639 - targetXY.X;
                if (_attributes._initialDir != 0)
                    targetXY.Y = 1151 - targetXY.Y;
                sub_E41A(ref targetXY);
            }
        }

        /// <summary>
        /// Clamps X into the zone and leaves Y unchanged.
        /// </summary>
        private void sub_E41A(ref Point targetXY)
        {
            if (targetXY.X < _zoneXY1.X) 
                targetXY.X = _zoneXY1.X;
            else if (targetXY.X > _zoneXY2.X) 
                targetXY.X = _zoneXY2.X;
        }

        /// <summary>
        /// Clamps Y into the zone and leaves X unchanged.
        /// </summary>
        private void sub_E438(ref Point targetXY)
        {
            if (targetXY.Y < _zoneXY1.Y) targetXY.Y = _zoneXY1.Y;
            else if (targetXY.Y > _zoneXY2.Y) targetXY.Y = _zoneXY2.Y;
        }

        /// <summary>
        /// Positioning for a pos 0 player without input. It follows the ball carrier, or the loose
        /// ball, predicts that entity's position, and picks an X on the line whose Y comes from
        /// sub_E5CC; the target Y is always that line.
        /// </summary>
        private void sub_E456(Match match)
        {
            Entity entity = match.EntityBall;
            if (match.EntityHoldingBall != null)
                entity = match.EntityHoldingBall;

            Point xy = sub_E7F6(entity);
            int resultYmax = sub_E5CC();
            int mode = -1;
            int resultX = -1;
            if (xy.X < 272 || xy.X > 368)
            {
                if (xy.X < 272)
                {
                    resultX = sub_E60A(xy, resultYmax);
                    if (resultX <= 352)
                    {
                        if (resultX <= 256)
                            resultX = 256;
                    }
                    else
                        resultX = 320;
                }
                else if (xy.X > 368)
                {
                    resultX = sub_E5F8(xy, resultYmax);
                    if (resultX >= 288)
                    {
                        if (resultX >= 384)
                            resultX = 384;
                    }
                    else
                        resultX = 320;
                }
                mode = 2;
            }
            if (mode == -1)
            {
                // In the middle band: far from the own end (Y < 1024, or Y > 128 for initialDir
                // other than 0) the predicted X is kept. Closer in, the entity's direction sets
                // heading 1, 2 or 3 from the three listed directions.
                int heading = -1;
                if (_attributes._initialDir == 0)
                {
                    if (xy.Y < 1024) mode = 1;
                    else
                    {
                        if (entity._dir == 3) heading = 2;
                        else if (entity._dir == 5) heading = 3;
                        else if (entity._dir == 4) heading = 1;
                    }
                }
                else
                {
                    if (xy.Y > 128) mode = 1;
                    else
                    {
                        if (entity._dir == 7) heading = 3;
                        else if (entity._dir == 1) heading = 2;
                        else if (entity._dir == 0) heading = 1;
                    }
                }

                // Heading 1 keeps X only for the loose ball or for a carrier in throwing state
                // 61560 (set by sub_F020). Otherwise the default below decides.
                if (heading == 1)
                {
                    if (entity == match.EntityBall || entity._pThink == 61560)
                        mode = 1;
                }
                else if (heading == 2 || heading == 3)
                {
                    // Headings 2 and 3 try one diagonal projection, and if it is out of range they
                    // try the other. When the first stays in range, the mode is 2 for a loose ball
                    // or throwing carrier, and 3 otherwise.
                    if (heading == 2)
                    {
                        resultX = sub_E60A(xy, resultYmax);
                        if (resultX > 352)
                        {
                            resultX = sub_E5F8(xy, resultYmax);
                            if (resultX >= 288)
                                mode = 3;
                            else
                                mode = 1;
                        }
                    }
                    else if (heading == 3)
                    {
                        resultX = sub_E5F8(xy, resultYmax);
                        if (resultX < 288)
                        {
                            resultX = sub_E60A(xy, resultYmax);
                            if (resultX <= 352)
                                mode = 3;
                            else
                                mode = 1;
                        }
                    }
                    if (mode == -1)
                    {
                        if (entity == match.EntityBall || entity._pThink == 61560)
                            mode = 2;
                        else
                            mode = 3;
                    }
                }
                // Default: compares X − dy with 288 and X + dy with 352. Mode 1 applies when both
                // miss or both are in range; otherwise mode 3 uses the projection that is in
                // range.
                if (mode == -1)
                {
                    resultX = sub_E5F8(xy, resultYmax);
                    if (resultX < 288)
                    {
                        resultX = sub_E60A(xy, resultYmax);
                        if (resultX > 352) mode = 1;
                        else mode = 3;
                    }
                    else
                    {
                        resultX = sub_E60A(xy, resultYmax);
                        if (resultX <= 352) mode = 1;
                        else
                        {
                            resultX = sub_E5F8(xy, resultYmax);
                            mode = 3;
                        }
                    }
                }
            }

            if (mode == -1)
                throw new Exception();
            if (mode >= 2)
                if (resultX == -1)
                    throw new Exception();
            // Mode 3 takes the midpoint: predicted X 320 and resultX 400 give 360.
            if (mode == 3)
                resultX = (resultX + xy.X) / 2;
            if (mode >= 2)
                xy.X = resultX;
            xy.Y = resultYmax;
            sub_E41A(ref xy);
            _targetXY = xy;
            sub_EB7A(match);
        }

        /// <summary>
        /// Line Y for sub_E456: zoneXY2.Y for initialDir 0, zoneXY1.Y otherwise.
        /// </summary>
        private int sub_E5CC()
        {
            if (_attributes._initialDir == 0)
                return _zoneXY2.Y;
            else
                return _zoneXY1.Y;
        }

        /// <summary>
        /// Line Y for the goalkeeper: 1120 or 32, the same values at which sub_F3A2_sub_F3C4
        /// reflects positions.
        /// </summary>
        private int sub_E5E2()
        {
            if (_attributes._initialDir == 0)
                return 1120;
            else
                return 32;
        }

        /// <summary>
        /// Projects along a 45-degree line, returning X minus the vertical distance to lineY. For
        /// example, X 300, Y 900 and lineY 1120 give 300 - 220 = 80.
        /// </summary>
        private int sub_E5F8(Point targetXY, int lineY)
        {
            int diff = Math.Abs(lineY - targetXY.Y);
            return targetXY.X - diff;
        }

        /// <summary>
        /// Mirror of sub_E5F8, projecting the other way: X 300, Y 900 and lineY 1120 give 300 + 220
        /// = 520.
        /// </summary>
        private int sub_E60A(Point targetXY, int lineY)
        {
            int diff = Math.Abs(lineY - targetXY.Y);
            return targetXY.X + diff;
        }

        /// <summary>
        /// Goalkeeper AI for an input slot. Against a loose ball or an opposing carrier it dives or
        /// jumps when within reach, or may hold position on an aggression roll if the target is
        /// still. Otherwise, and whenever a teammate holds the ball, it moves partway from the
        /// predicted position toward the line from sub_E5E2.
        /// </summary>
        private void sub_E61A_Goalkeeper(Match match)
        {
            int mode = -1;
            Entity entity = match.EntityHoldingBall;
            Point xy = Point.Empty;
            if (match.EntityHoldingBall == null || _attributes._initialDir != match.EntityHoldingBall.GetPlayer._attributes._initialDir)
            {
                if (match.EntityHoldingBall == null) entity = match.EntityBall;
                if (!Bit6_IsOffscreen)
                {
                    // Reach is bonusFromSpd × 8, so with a bonus of 6 a ball distance up to 48
                    // triggers sub_E982.
                    _bonusFromSpd = sub_DE88_CalcBonusFromSpd();
                    if (((_bonusFromSpd * 8) >= _distanceToBall))
                    {
                        xy = sub_E7F6(entity);
                        sub_E982(match, xy);
                        return;
                    }
                }

                if (entity._velocityXY.IsEmpty)
                {
                    // The keeper stays put on a passed halved aggression roll when the target is
                    // not moving. Mode 1 then keeps the current position.
                    if (_attributes._agr / 2 > Game.myRandom.NextByte())
                    {
                        xy = _terrainXY;
                        mode = 1;
                    }
                }
            }

            // Modes: 2 moves Y halfway to the line and keeps X; 3 also averages X with x; 4
            // weights X three to one toward the predicted X. The X limits here are 272 and 368,
            // and out-of-range projections become 320.
            if (mode == -1)
            {
                xy = sub_E7F6(entity);
                int y = sub_E5E2();
                int x = -1;
                if (xy.X < 272 || xy.X > 368)
                {
                    if (xy.X < 272)
                    {
                        x = sub_E60A(xy, y);
                        if (x <= 368)
                        {
                            if (x <= 272)
                                x = 272;
                        }
                        else
                            x = 320;
                    }
                    else if (xy.X > 368)
                    {
                        x = sub_E5F8(xy, y);
                        if (x >= 272)
                        {
                            if (x >= 368)
                                x = 368;
                        }
                        else
                            x = 320;
                    }

                    mode = 3;
                }

                if (mode == -1)
                {
                    int heading = -1;
                    if (_attributes._initialDir == 0)
                    {
                        if (xy.Y < 1024) mode = 2;
                        else
                        {
                            if (entity._dir == 3) heading = 2;
                            else if (entity._dir == 5) heading = 3;
                            else if (entity._dir == 4) heading = 1;
                        }
                    }
                    else
                    {
                        if (xy.Y > 128) mode = 2;
                        else
                        {
                            if (entity._dir == 7) heading = 3;
                            else if (entity._dir == 1) heading = 2;
                            else if (entity._dir == 0) heading = 1;
                        }
                    }

                    if (heading == 1)
                    {
                        if (entity == match.EntityBall || entity._pThink == 61560)
                            mode = 2;
                    }
                    else if (heading == 2 || heading == 3)
                    {
                        if (heading == 2)
                        {
                            x = sub_E60A(xy, y);
                            if (x > 368)
                            {
                                x = sub_E5F8(xy, y);
                                if (x >= 272)
                                    mode = 4;
                                else
                                    mode = 2;
                            }
                        }
                        else if (heading == 3)
                        {
                            x = sub_E5F8(xy, y);
                            if (x < 272)
                            {
                                x = sub_E60A(xy, y);
                                if (x <= 368)
                                    mode = 4;
                                else
                                    mode = 2;
                            }
                        }
                        if (mode == -1)
                        {
                            if (entity == match.EntityBall || entity._pThink == 61560)
                                mode = 3;
                            else
                                mode = 4;
                        }
                    }
                    if (mode == -1)
                    {
                        x = sub_E5F8(xy, y);
                        if (x < 272)
                        {
                            x = sub_E60A(xy, y);
                            if (x > 368)
                                mode = 2;
                            else
                                mode = 4;
                        }
                        else
                        {
                            x = sub_E60A(xy, y);
                            if (x <= 368)
                                mode = 2;
                            else
                            {
                                x = sub_E5F8(xy, y);
                                mode = 4;
                            }
                        }
                    }
                }

                if (mode == -1)
                    throw new Exception();
                if (mode >= 3)
                    if (x == -1)
                        throw new Exception();
                if (mode >= 2)
                    if (y == -1)
                        throw new Exception();
                // Mode 4 example: predicted X 320 and x 400 give x 360, and then X 340.
                if (mode == 4)
                    x = (x + xy.X) / 2;
                if (mode >= 3)
                    xy.X = (xy.X + x) / 2;
                if (mode >= 2)
                    xy.Y = (xy.Y + y) / 2;
            }

            // An empty point at this stage is treated as a failed decision.
            if (xy.IsEmpty)
                throw new Exception();
            // The chosen point is clamped into the zone on both axes before the keeper walks
            // there.
            sub_E41A(ref xy);
            sub_E438(ref xy);
            _targetXY = xy;
            sub_EB7A(match);
        }

        /// <summary>
        /// Predicts an entity's position with a lead of velocity &lt;&lt; bonus, where bonus comes
        /// from the int table. If the predicted Y leaves the zone band, the lead is halved and
        /// retried until it fits or bonus reaches 0, which is always accepted; for initialDir other
        /// than 0 only zoneXY1.Y is checked. Velocity Y 4 with bonus 3 tries leads 32, 16, 8, then
        /// 4, and X uses the final bonus.
        /// </summary>
        private Point sub_E7F6(Entity entity)
        {
            Point predictedXY = entity._terrainXY;
            int bonus = CalcBonusFromInt2();
            int lead;
            while (true)
            {
                lead = entity._velocityXY.Y;
                lead <<= bonus;
                predictedXY.Y += lead;
                if (bonus == 0)
                {
                    break;
                }
                if ((_attributes._initialDir != 0 || predictedXY.Y <= _zoneXY2.Y) && predictedXY.Y >= _zoneXY1.Y)
                {
                    break;
                }
                predictedXY.Y -= lead;
                bonus--;
            }
            lead = entity._velocityXY.X;
            lead <<= bonus;
            predictedXY.X += lead;
            return predictedXY;
        }

        /// <summary>
        /// Contact reaction; returns true once it has started an action. The first opponent in
        /// contact range that is upright and on screen triggers an attack or a step away. Failing
        /// that, the own team's input player, if closer than 30 by box distance and 32 by vector,
        /// makes this player step away.
        /// </summary>
        private bool sub_E854(Match match)
        {
            // Callers only run during play, so a paused clock here throws.
            if (match.Bit7_IsClockPaused)
                throw new Exception();
            if (Bit6_IsOffscreen)
                return false;

            Player[] players = match.PlayersTeam1;
            if (Bit3_IsTeam1_IsElectrobounced)
                players = match.PlayersTeam2;
            foreach (var player in players)
            {
                if (player.Bit4_IsFalling)
                    continue;
                if (_distanceToOpposingPlayers[player._index] > 30)
                    continue;
                if (player.Bit6_IsOffscreen)
                    continue;
                // The player attacks when it is not carrying the ball and is a goalkeeper, or the
                // opponent carries the ball, or agr at full value beats _random. Input players
                // tackle or jump through sub_EA56, and the rest do a standing tackle. A carrier
                // always steps away.
                if (this != match.EntityHoldingBall && (_attributes._pos == 0 || player == match.EntityHoldingBall || _attributes._agr > _random))
                {
                    if (this == match.PlayerHavingInputTeam1 || this == match.PlayerHavingInputTeam2)
                        sub_EA56(match, player);
                    else
                        sub_EAF4(player);
                }
                else
                {
                    sub_EB38(match, player);
                }
                return true;
            }

            Player teammate = match.PlayerHavingInputTeam1;
            if (!Bit3_IsTeam1_IsElectrobounced)
                teammate = match.PlayerHavingInputTeam2;
            if (!teammate.Bit4_IsFalling)
            {
                if (teammate != this)
                {
                    // The teammate's position is offset by its sprite origin, which sub_F6B8
                    // refreshes each frame.
                    int x = teammate._terrainXY.X + teammate._originXY.X;
                    int y = teammate._terrainXY.Y + teammate._originXY.Y;
                    Point targetXY = new Point(x, y);
                    if (CalcBoxDistance(targetXY, 30) <= 30)
                    {
                        Point vector;
                        if (CalcVector(targetXY, out vector) <= 32)
                        {
                            sub_EB38(match, teammate);
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Tackles or jumps at a point. A jump is chosen only for a loose ball outside the score
        /// multiplier, with sprite index above 2 and within bonusFromSpd × 6 of the player.
        /// Anything else becomes a tackle or dive through sub_EA62.
        /// </summary>
        private void sub_E982(Match match, Point targetXY)
        {
            _targetXY = targetXY;
            Bit0_IsBusy = true;
            _bonusFromSpd = sub_DE88_CalcBonusFromSpd();
            DirBits dirBits = GetDirBitsToTargetBetter(targetXY);
            int pOpcodesList;
            int velocity;
            if (match.EntityHoldingBall != null || (_bonusFromSpd * 6) < _distanceToBall || match.Bit2_IsBallInScoreMultiplier || match.EntityBall._spriteIndex <= 2)
            {
                if (dirBits.HasNoDirection)
                    _dir = _attributes._initialDir;
                else
                    _dir = GetDirFromDirBits(dirBits);
                sub_EA62_CalcOpcodesTypeAndVelocityC(match, out pOpcodesList, out velocity);
            }
            else
            {
                // Jump velocity is 0 when the point gives no direction. Otherwise it is 4 plus one
                // for each Match speed threshold that spd exceeds, so at most 7.
                velocity = 0;
                if (dirBits.HasDirection)
                {
                    _dir = GetDirFromDirBits(dirBits);
                    velocity = 4;
                    if (_attributes._spd > Match.SpeedMaxForVelocity4)
                    {
                        velocity++;
                        if (_attributes._spd > Match.SpeedMaxForVelocity5)
                        {
                            velocity++;
                            if (_attributes._spd > Match.SpeedMaxForVelocity6)
                                velocity++;
                        }
                    }
                }
                pOpcodesList = 24262;
                sub_F5A8_SetOpcodesAndVelocityFromDir(pOpcodesList, velocity);
                _opcodeIndex = 0;
                Bit1_IsJumping = true;
                // The jump state, run by sub_F290, ends the jump after bonusFromSpd + 2 opcodes.
                _pThink = 62096;
                return;
            }
            sub_F5A8_SetOpcodesAndVelocityFromDir(pOpcodesList, velocity);
        }

        private void sub_EA56(Match match, Entity entity)
        {
            Point targetXY = sub_F364(entity);
            sub_E982(match, targetXY);
        }

        /// <summary>
        /// Starts a tackle. Field players use velocity 5, plus one each above spd 140, 170 and 200
        /// (spd 180 gives 7), and enter state 62268. A goalkeeper facing a direction with (dir
        /// &amp; 3) != 0, while the ball is loose and moving, dives instead: side-specific list,
        /// velocity 8, and state 62260, where pickup becomes a block.
        /// </summary>
        private void sub_EA62_CalcOpcodesTypeAndVelocityC(Match match, out int pOpcodesList, out int velocity)
        {
            Bit5_IsTackling_IsBlocking = true;
            _opcodeIndex = 0;
            if (_attributes._pos != 0)
            {
                pOpcodesList = 24134;
                velocity = 5;
                if (_attributes._spd > 140)
                {
                    velocity++;
                    if (_attributes._spd > 170)
                    {
                        velocity++;
                        if (_attributes._spd > 200) velocity++;
                    }
                }
                _pThink = 62268;
                return;
            }
            if (match.EntityHoldingBall == null)
            {
                if (match.EntityBall._velocityXY != Point.Empty)
                {
                    if ((_dir & 3) != 0)
                    {
                        pOpcodesList = 24550;
                        if (_attributes._initialDir != 0)
                            pOpcodesList = 24582;
                        velocity = 8;
                        _pThink = 62260;
                        return;
                    }
                }
            }
            pOpcodesList = 24134;
            velocity = 5;
            if (_attributes._spd > 140)
            {
                velocity++;
                if (_attributes._spd > 170)
                {
                    velocity++;
                    if (_attributes._spd > 200) velocity++;
                }
            }
            _pThink = 62268;
        }

        /// <summary>
        /// Standing tackle toward an opponent. The player faces the opponent, or its start
        /// direction when standing on top of it, with velocity 0. It then enters state 60758, where
        /// sub_ED56_TackleCheckHit tests for a hit each frame.
        /// </summary>
        private void sub_EAF4(Player player)
        {
            DirBits dirBits = GetDirBitsToTargetBetter(player._terrainXY);
            if (dirBits.HasNoDirection)
                _dir = _attributes._initialDir;
            else
                _dir = GetDirFromDirBits(dirBits);
            _opcodeIndex = 0;
            Bit0_IsBusy = true;
            sub_F5A8_SetOpcodesAndVelocityFromDir(24166, 0);
            _pThink = 60758;
        }

        /// <summary>
        /// Steps away from a player: (dir + 4) &amp; 7 reverses the direction, so an opponent in
        /// direction 2 makes this player face 6.
        /// </summary>
        private void sub_EB38(Match match, Player player)
        {
            DirBits dirBits = GetDirBitsToTargetBetter(player._terrainXY);
            if (dirBits.HasNoDirection)
                _dir = _attributes._initialDir;
            else
            {
                int dir = GetDirFromDirBits(dirBits);
                _dir = (dir + 4) & 7;
            }
            // Keeping only the low three bits of the opcode index preserves the walk cycle's phase
            // while the list changes.
            _opcodeIndex &= 7;
            int pOpcodesList;
            int velocity;
            sub_ECF6_CalcOpcodesTypeAndVelocityA(match, out pOpcodesList, out velocity);
            sub_F5A8_SetOpcodesAndVelocityFromDir(pOpcodesList, velocity);
            _pThink = 62276;
        }

        /// <summary>
        /// Starts a walk toward _targetXY. An axis closer than 4 snaps onto the target and drops
        /// out of the direction, so (100, 200) toward (102, 260) sets X to 102 and moves only along
        /// Y. If the player is still short of the target, walk state 60428 continues in sub_EC0C;
        /// otherwise the player stands through sub_F212.
        /// </summary>
        public void sub_EB7A(Match match)
        {
            DirBits dirBits = GetDirBitsToTargetBetter(_targetXY);
            if (dirBits.HasDirection)
            {
                int dx = Math.Abs(_targetXY.X - _terrainXY.X);
                if (dx < 4)
                {
                    _terrainXY.X = _targetXY.X;
                    dirBits.Bit2_IsLeft = false;
                    dirBits.Bit3_IsRight = false;
                }
                int dy = Math.Abs(_targetXY.Y - _terrainXY.Y);
                if (dy < 4)
                {
                    _terrainXY.Y = _targetXY.Y;
                    dirBits.Bit0_IsUp = false;
                    dirBits.Bit1_IsDown = false;
                }
                if (_terrainXY != _targetXY)
                {
                    _dir = GetDirFromDirBits(dirBits);
                    int pOpcodesList, velocity;
                    sub_ECF6_CalcOpcodesTypeAndVelocityA(match, out pOpcodesList, out velocity);
                    sub_F5A8_SetOpcodesAndVelocityFromDir(pOpcodesList, velocity);
                    _opcodeIndex &= 7;
                    _pThink = 60428;
                    return;
                }
            }
            sub_F212(match);
        }

        /// <summary>
        /// Per-frame walk. Within a box distance of 32 the direction is recomputed every frame from
        /// plain signs (sub_F44A). Farther out it is only recomputed when the opcode index is 0, so
        /// the heading holds through a walk cycle.
        /// </summary>
        private void sub_EC0C(Match match)
        {
            int distance = CalcBoxDistance(_targetXY, 32);
            DirBits dirBits;
            if (distance <= 32)
                dirBits = sub_F44A(_targetXY);
            else
            {
                if (_opcodeIndex != 0) return;
                dirBits = GetDirBitsToTargetBetter(_targetXY);
            }
            if (dirBits.HasDirection)
            {
                int dx = Math.Abs(_targetXY.X - _terrainXY.X);
                if (dx < 4)
                {
                    _terrainXY.X = _targetXY.X;
                    dirBits.Bit2_IsLeft = false;
                    dirBits.Bit3_IsRight = false;
                }
                int dy = Math.Abs(_targetXY.Y - _terrainXY.Y);
                if (dy < 4)
                {
                    _terrainXY.Y = _targetXY.Y;
                    dirBits.Bit0_IsUp = false;
                    dirBits.Bit1_IsDown = false;
                }
                if (_terrainXY != _targetXY)
                {
                    _dir = GetDirFromDirBits(dirBits);
                    int pOpcodesList, velocity;
                    sub_ECF6_CalcOpcodesTypeAndVelocityA(match, out pOpcodesList, out velocity);
                    sub_F5A8_SetOpcodesAndVelocityFromDir(pOpcodesList, velocity);
                    return;
                }
            }
            // On arrival, a field input player keeps following a ball carrier other than itself
            // while the clock runs, walking to the carrier's predicted position. Everyone else
            // stands.
            if (this == match.PlayerHavingInputTeam1 || this == match.PlayerHavingInputTeam2)
            {
                if (_attributes._pos != 0)
                {
                    if (match.EntityHoldingBall != null)
                    {
                        if (this != match.EntityHoldingBall)
                        {
                            if (!match.Bit7_IsClockPaused)
                            {
                                _targetXY = sub_F364(match.EntityHoldingBall);
                                sub_EB7A(match);
                                return;
                            }
                        }
                    }
                }
            }
            sub_F212(match);
        }

        /// <summary>
        /// Walk list and velocity. Goalkeepers during play use a side-specific list. Velocity is 4,
        /// plus one above spd 140, one more above 200, and one more without the ball, so spd 150
        /// gives 5 when carrying and 6 otherwise.
        /// </summary>
        private void sub_ECF6_CalcOpcodesTypeAndVelocityA(Match match, out int pOpcodesList, out int velocity)
        {
            pOpcodesList = 24198;
            if (_attributes._pos == 0)
            {
                if (!match.Bit7_IsClockPaused)
                {
                    pOpcodesList = 24454;
                    if (_attributes._initialDir != 0)
                        pOpcodesList = 24518;
                }
            }

            velocity = 4;
            if (_attributes._spd > 140)
            {
                velocity = velocity + 1;
                if (_attributes._spd > 200)
                    velocity = velocity + 1;
            }
            if (this != match.EntityHoldingBall)
                if (velocity != 7)
                    velocity = velocity + 1;
        }

        /// <summary>
        /// Tests a tackle against opponents, and is skipped while the clock is paused or the player
        /// is off screen.
        /// </summary>
        private void sub_ED56_TackleCheckHit(Match match)
        {
            if (match.Bit7_IsClockPaused) return;
            if (Bit6_IsOffscreen) return;
            Player[] players;
            if (Bit3_IsTeam1_IsElectrobounced) players = match.PlayersTeam2; else players = match.PlayersTeam1;
            sub_ED92_TackleCheckHit_Helper(match, players);
        }

        /// <summary>
        /// Only the first opponent that is in contact range, upright, on screen and passes sub_FC24
        /// is tried. Hit or miss, the state then moves to 62178, so the tackle ends through
        /// sub_F2E2.
        /// </summary>
        private void sub_ED92_TackleCheckHit_Helper(Match match, Player[] players)
        {
            foreach (var player in players)
            {
                if (player.Bit4_IsFalling) continue;
                if (_distanceToOpposingPlayers[player._index] > 30) continue;
                if (player.Bit6_IsOffscreen) continue;
                if (!player.sub_FC24(match)) continue;
                _pThink = 62178;

                // hit
                if (Game.myRandom.NextByte() <= player.sub_EE9C_CalcTackleProbability(match, this))
                {
                    // On a hit, the victim takes damage, drops any equipment and falls. Its state
                    // becomes 62276 unless it was itself diving or tackling (62260, 62268 or
                    // 60758).
                    _successfulTackles++;
                    player.sub_EEFC_HitByTackle(match, this);
                    player._opcodeIndex = 0;
                    player.Bit0_IsBusy = true;
                    player.Bit4_IsFalling = true;
                    if (player._pThink != 62260 && player._pThink != 62268 && player._pThink != 60758)
                        player._pThink = 62276;

                    // A falling tackler sends the victim in the reversed direction, and otherwise
                    // in the tackler's own direction. A tackler with the tackling flag raises the
                    // fall velocity from 3 to 4.
                    if (Bit4_IsFalling)
                        player._dir = _dir + 4 & 7;
                    else
                        player._dir = _dir;

                    int velocity = 3;
                    if (Bit5_IsTackling_IsBlocking)
                        velocity = 4;
                    player.sub_F5A8_SetOpcodesAndVelocityFromDir(24294, velocity);

                    // clear/reset the current player play ball
                    if (player == match.EntityHoldingBall)
                    {
                        // A carrier loses the ball: it goes loose when the tackler is falling, and
                        // otherwise the tackler takes it with the carry list.
                        if (Bit4_IsFalling)
                        {
                            match.EntityHoldingBall = null;
                        }
                        else
                        {
                            match.EntityHoldingBall = this;
                            match.EntityBall._pOpcodes = 21896;
                            match.EntityBall._opcodeIndex = 0;
                        }
                    }
                }
                return;
            }
        }

        /// <summary>
        /// def belongs to this defending player and att to the tackler. A goalkeeper's def rises by
        /// half, capped at 255, so 200 becomes 255. The relative facing (_dir − player._dir + 8)
        /// &amp; 7 selects a malus from Match. A tackler with the tackling flag, or a jumping
        /// defender, lowers def further.
        /// </summary>
        private int sub_EE9C_CalcTackleProbability(Match match, Player player)
        {
            int att = player._attributes._att;
            int def = _attributes._def;
            if (_attributes._pos == 0)
            {
                def += def / 2;
                if (def > 255)
                    def = 255;
            }
            int deltaDir = _dir - player._dir + 8 & 7;
            def -= Match.GetTackleDefMalus(deltaDir);
            if (player.Bit5_IsTackling_IsBlocking)
                def -= match._tackleDefMalusTackling;
            if (Bit1_IsJumping)
                def -= match._tackleDefMalusJumping;
            // Tackle success threshold, compared against a random byte 0..255 with <=. Example:
            // the tackler's att is 150 and this player's def is 120, so the threshold is (150 +
            // 256 - 120) / 2 = 143, about a 56% hit chance. The penalties subtracted from def can
            // push def below zero, which raises the result above 255, and then every roll hits.
            return (att + 256 - def) / 2;
        }

        /// <summary>
        /// Damage is (attacker pow + 150 − own sta) / 16, at least 1; pow 160 and sta 130 give 11.
        /// Health drops by that amount, floored at 0, and every stat drops by half of it (at least
        /// 1) with a floor of 100 from ReduceAttribute. Any carried equipment is dropped.
        /// </summary>
        public void sub_EEFC_HitByTackle(Match match, Player player)
        {
            int pow = player._attributes._pow;
            int sta = _attributes._sta;
            int damage = (pow + 150 - sta) / 16;
            if (damage == 0)
                damage = 1;
            _attributes._health -= damage;
            if (_attributes._health < 0)
                _attributes._health = 0;
            damage /= 2;
            if (damage == 0)
                damage = 1;
            ReduceAttribute(ref _attributes._agr, damage);
            ReduceAttribute(ref _attributes._att, damage);
            ReduceAttribute(ref _attributes._def, damage);
            ReduceAttribute(ref _attributes._spd, damage);
            ReduceAttribute(ref _attributes._thr, damage);
            ReduceAttribute(ref _attributes._pow, damage);
            ReduceAttribute(ref _attributes._sta, damage);
            ReduceAttribute(ref _attributes._int, damage);
            sub_FF3A_UnequipEquipment(match);
        }

        /// <summary>
        /// Shot at goal: the button is released when the distance is within thr × 2, and held
        /// otherwise.
        /// </summary>
        private void sub_EF50(Match match)
        {
            _targetXY = sub_DEA4_SetInputToGoal(match);
            Point vector;
            int distance = CalcVector(_targetXY, out vector);
            if (distance <= (_attributes._thr * 2))
                sub_EFFC(match);
            else
                sub_EFD8(match);
        }

        /// <summary>
        /// Throws toward goal with the button held. When that direction equals the main blocked
        /// one, it aims at a side wall instead: X 32 or 608 by bit 4 of _random, with Y moved
        /// forward by the horizontal gap. From (300, 600) toward X 32 with initialDir 0, Y becomes
        /// 600 − 268 = 332.
        /// </summary>
        private void sub_EF7C(Match match)
        {
            _targetXY = sub_DEA4_SetInputToGoal(match);
            DirBits dirBits = GetDirBitsToTargetBetter(_targetXY);
            if (dirBits.Data == match._dirBitsA.Data)
            {
                int x = 32;
                if (((_random >> 4) & 1) == 1)
                    x = 608;
                _targetXY.X = x;
                int dx = Math.Abs(_targetXY.X - _terrainXY.X);
                int y = _terrainXY.Y;
                if (_attributes._initialDir == 0)
                    y -= dx;
                else
                    y += dx;
                _targetXY.Y = y;
            }
            sub_EFD8(match);
        }

        /// <summary>
        /// Throws with the team input's button set; sub_F078 reads it at release to pick the ball
        /// list.
        /// </summary>
        private void sub_EFD8(Match match)
        {
            if (Bit3_IsTeam1_IsElectrobounced)
                match._input1.Bit7_IsButton = true;
            else
                match._input2.Bit7_IsButton = true;
            sub_F020(match);
        }

        /// <summary>
        /// Throws with the team input's button cleared.
        /// </summary>
        private void sub_EFFC(Match match)
        {
            if (Bit3_IsTeam1_IsElectrobounced)
                match._input1.Bit7_IsButton = false;
            else
                match._input2.Bit7_IsButton = false;
            sub_F020(match);
        }

        /// <summary>
        /// Starts the throw animation toward _targetXY and records this player as the thrower,
        /// which the pickup, block and electrobounce checks compare against. sub_F078 releases the
        /// ball in state 61560.
        /// </summary>
        private void sub_F020(Match match)
        {
            DirBits dirBits = GetDirBitsToTargetBetter(_targetXY);
            if (dirBits.Data == 0)
                _dir = _attributes._initialDir;
            else
                _dir = GetDirFromDirBits(dirBits);
            _opcodeIndex = 0;
            sub_F5A8_SetOpcodesAndVelocityFromDir(24230, 0);
            Bit0_IsBusy = true;
            Bit2_IsThrowing = true;
            _pThink = 61560;
            match.PlayerThrower = this;
        }

        /// <summary>
        /// The release waits until the throw animation reaches opcode index 4, and the holder is
        /// kept while the clock is paused.
        /// </summary>
        private void sub_F078(Match match)
        {
            if (_opcodeIndex < 4)
                return;
            if (!match.Bit7_IsClockPaused)
                match.EntityHoldingBall = null;
            match.SetBallSpeedFromThr(_attributes._thr);
            Entity ball = match.EntityBall;
            ball._dir = _dir;
            ball._velocityXY = Match.GetVelocityXYFromDir(_dir, 8);
            ball._pOpcodes = 21800;
            ball._opcodeIndex = 0;
            Input inputAtRelease;
            Input input;
            if (Bit3_IsTeam1_IsElectrobounced)
            {
                // The ball can hit as many players as the thrower's side multiplier, plus one.
                match._electrobouncedBallRemainingHits = match.ScoreMultipliers._team1;
                match._electrobouncedBallRemainingHits++;

                input = match._input1;
                // The input state is captured before its button is cleared, so the release uses
                // the state the throw was made with. Computer-controlled sides also have left and
                // right cleared.
                inputAtRelease = (Input)input.Clone();
                input.Bit7_IsButton = false;
                if (match.Bit0_IsComputerPlayer1)
                {
                    input.Bit2_IsLeft = false;
                    input.Bit3_IsRight = false;
                }
            }
            else
            {
                match._electrobouncedBallRemainingHits = match.ScoreMultipliers._team2;
                match._electrobouncedBallRemainingHits++;

                input = match._input2;
                inputAtRelease = (Input)input.Clone();
                input.Bit7_IsButton = false;
                if (match.Bit1_IsComputerPlayer2)
                {
                    input.Bit2_IsLeft = false;
                    input.Bit3_IsRight = false;
                }
            }
            // A held button selects the other ball animation list.
            if (inputAtRelease.Bit7_IsButton)
                ball._pOpcodes = 21702;
            // A throw with no X motion can be bent by left or right (±4), and one with no Y motion
            // by up or down. Diagonal throws are unchanged.
            if (ball._velocityXY.X == 0)
            {
                if (inputAtRelease.Bit2_IsLeft)
                    ball._velocityXY.X = -4;
                else if (inputAtRelease.Bit3_IsRight)
                    ball._velocityXY.X = 4;
            }
            else if (ball._velocityXY.Y == 0)
            {
                if (inputAtRelease.Bit0_IsUp)
                    ball._velocityXY.Y = -4;
                else if (inputAtRelease.Bit1_IsDown)
                    ball._velocityXY.Y = 4;
            }
            _pThink = 62276;
        }

        /// <summary>
        /// Catch animation: faces the ball and takes the list entry for that direction directly,
        /// with goalkeepers using side-specific lists. With the ball on the player no animation
        /// starts, but the state is still reset.
        /// </summary>
        private void sub_F1B4(Match match)
        {
            DirBits dirBits = GetDirBitsToTargetBetter(match.EntityBall._terrainXY);
            if (dirBits.HasDirection)
            {
                _dir = GetDirFromDirBits(dirBits);
                int pOpcodesList;
                if (_attributes._pos == 0)
                {
                    if (_attributes._initialDir == 0)
                        pOpcodesList = 24358;
                    else
                        pOpcodesList = 24390;
                }
                else
                    pOpcodesList = 24326;
                _pOpcodes = Match.GetOpcodesFromOpcodesList(pOpcodesList, _dir);
                _opcodeIndex = 0;
                Bit0_IsBusy = true;
            }
            _pThink = 62276;
        }

        /// <summary>
        /// Stands still. While paused, each call turns the facing one step toward the start
        /// direction, down for initialDir 0 and up otherwise, wrapped to 0–7, then waits 2 frames.
        /// So direction 3 goes to 2, 1, then 0.
        /// </summary>
        private void sub_F212(Match match)
        {
            if (match.Bit7_IsClockPaused)
            {
                if (_dir != _attributes._initialDir)
                {
                    if (_attributes._initialDir == 0)
                        _dir--;
                    else
                        _dir++;
                    _dir = (_dir + 8) % 8;
                    _timer = 2;
                }
            }
            int pOpcodesList;
            int velocity;
            sub_F25C_CalcOpcodesTypeAndVelocityB(match, out pOpcodesList, out velocity);
            sub_F5A8_SetOpcodesAndVelocityFromDir(pOpcodesList, velocity);
            _opcodeIndex = 0;
            _pThink = 62276;
        }

        /// <summary>
        /// Idle list with velocity 0; goalkeepers during play also snap back to their start
        /// direction.
        /// </summary>
        private void sub_F25C_CalcOpcodesTypeAndVelocityB(Match match, out int pOpcodesList, out int velocity)
        {
            pOpcodesList = 24102;
            if (_attributes._pos == 0)
            {
                if (!match.Bit7_IsClockPaused)
                {
                    _dir = _attributes._initialDir;
                    pOpcodesList = 24422;
                    if (_attributes._initialDir != 0)
                        pOpcodesList = 24486;
                }
            }
            velocity = 0;
        }

        /// <summary>
        /// Ends a jump once the opcode index reaches bonusFromSpd + 2 (a bonus of 5 ends at 7). It
        /// moves to index 18, releases the button, and keeps a carried ball's animation in step.
        /// </summary>
        private void sub_F290(Match match)
        {
            if ((_bonusFromSpd + 2) > _opcodeIndex)
                return;
            _opcodeIndex = 18;
            if (Bit3_IsTeam1_IsElectrobounced) match._input1.Bit7_IsButton = false;
            else match._input2.Bit7_IsButton = false;
            if (this == match.EntityHoldingBall)
                match.EntityBall._opcodeIndex = 18;
            _pThink = 62276;
            Bit1_IsJumping = false;
        }

        private void sub_F2E2(Match match)
        {
            // (_bonusFromSpd + 255) & 255 is the bonus minus one, kept within a byte. A bonus
            // of 0 gives 255, so that move only ends when the opcode index reaches 255.
            if (((_bonusFromSpd + 256 - 1) & 255) > _opcodeIndex)
                return;
            // The tackle then continues from opcode index 15 with the button released.
            _opcodeIndex = 15;
            if (Bit3_IsTeam1_IsElectrobounced) match._input1.Bit7_IsButton = false;
            else match._input2.Bit7_IsButton = false;
            _pThink = 62276;
        }

        /// <summary>
        /// Dive state 62260 and tackle state 62268 both test for the end of the move first and for
        /// a hit second, so the final frame still tests for a hit.
        /// </summary>
        private void sub_F334(Match match)
        {
            sub_F2E2(match);
            sub_ED56_TackleCheckHit(match);
        }

        private void sub_F33C(Match match)
        {
            sub_F2E2(match);
            sub_ED56_TackleCheckHit(match);
        }

        /// <summary>
        /// Think delay from a byte table indexed by int: int 100 to 109 read entry 0, and each 10
        /// more points moves one entry on.
        /// </summary>
        public void sub_F346_CalcBonusFromInt()
        {
            int index = (_attributes._int - 100) / 10;
            int address = 0x532 + index; // 1330
            _timer = ExtensionByte.ReadByte(Game.AtariDisk, Game.AtariRamToDisk(address));
        }

        /// <summary>
        /// Predicts an entity's position as position + (velocity &lt;&lt; bonus), with bonus from
        /// the int table, then reflects it inside the field. For example, velocity (2, −3) with
        /// bonus 2 adds (8, −12).
        /// </summary>
        private Point sub_F364(Entity entity)
        {
            int bonus = GetBonusFromInt02((_attributes._int - 100) / 10);
            Point predictedXY = new Point(entity._terrainXY.X + (entity._velocityXY.X << bonus), entity._terrainXY.Y + (entity._velocityXY.Y << bonus));
            sub_F3A2_sub_F3C4(ref predictedXY);
            return predictedXY;
        }

        /// <summary>
        /// Reflects across 32 and 608 in X and across 32 and 1120 in Y: X 20 becomes 44, and X 620
        /// becomes 596.
        /// </summary>
        private void sub_F3A2_sub_F3C4(ref Point p)
        {
            if (p.X <= 32)
                p.X = 64 - p.X;
            else if (p.X >= 608)
                p.X = 1216 - p.X;
            if (p.Y <= 32)
                p.Y = 64 - p.Y;
            else if (p.Y >= 1120)
                p.Y = 2240 - p.Y;
        }

        /// <summary>
        /// Direction from the signs of the coordinate differences alone; an equal coordinate sets
        /// no bit on that axis.
        /// </summary>
        private DirBits sub_F44A(Point p)
        {
            DirBits dirBits = new DirBits();
            if (p.X > _terrainXY.X)
            {
                dirBits.Bit3_IsRight = true;
            }
            else if (p.X < _terrainXY.X)
            {
                dirBits.Bit2_IsLeft = true;
            }
            if (p.Y > _terrainXY.Y)
            {
                dirBits.Bit1_IsDown = true;
            }
            else if (p.Y < _terrainXY.Y)
            {
                dirBits.Bit0_IsUp = true;
            }
            return dirBits;
        }

        /// <summary>
        /// Human control: a direction moves and no direction idles. The button throws when
        /// carrying, jumps at a reachable high ball, tackles while moving, or does a standing
        /// tackle when still.
        /// </summary>
        private void sub_F47E(Match match, Input input)
        {
            int dir = GetDirFromDirBits(input.DirBits);
            int pOpcodesList, velocity;
            sub_F25C_CalcOpcodesTypeAndVelocityB(match, out pOpcodesList, out velocity);
            if (dir < 0)
                _opcodeIndex = 0;
            else
            {
                // When sub_FBE4 returns false, the joystick direction is flipped with ^ 4.
                if (!sub_FBE4(match))
                    dir ^= 4;
                _dir = dir;
                sub_ECF6_CalcOpcodesTypeAndVelocityA(match, out pOpcodesList, out velocity);
                _opcodeIndex &= 7;
            }
            if (input.Bit7_IsButton)
            {
                if (this == match.EntityHoldingBall)
                {
                    pOpcodesList = 24230;
                    velocity = 0;
                    Bit0_IsBusy = true;
                    Bit2_IsThrowing = true;
                    _opcodeIndex = 0;
                    _pThink = 61560;
                    match.PlayerThrower = this;
                }
                else
                {
                    _bonusFromSpd = sub_DE88_CalcBonusFromSpd();
                    if (((_bonusFromSpd * 6) >= _distanceToBall) && (match.EntityHoldingBall == null && !match.Bit2_IsBallInScoreMultiplier && match.EntityBall._spriteIndex > 2))
                    {
                        pOpcodesList = 24262;
                        Bit0_IsBusy = true;
                        Bit1_IsJumping = true;
                        _opcodeIndex = 0;
                        _pThink = 62096;
                    }
                    else
                    {
                        Bit0_IsBusy = true;
                        // A nonzero velocity from the walk calculation gives a running tackle.
                        // Zero gives a standing tackle in state 60758, with the team input's
                        // button cleared.
                        if (velocity != 0)
                            sub_EA62_CalcOpcodesTypeAndVelocityC(match, out pOpcodesList, out velocity);
                        else
                        {
                            if (Bit3_IsTeam1_IsElectrobounced)
                                match._input1.Bit7_IsButton = false;
                            else
                                match._input2.Bit7_IsButton = false;
                            pOpcodesList = 24166;
                            _pThink = 60758;
                        }
                    }
                }
            }
            sub_F5A8_SetOpcodesAndVelocityFromDir(pOpcodesList, velocity);
        }

        /// <summary>
        /// sub_F6B8
        /// </summary>
        private void sub_F6B8()
        {
            // Sprite origin: a signed byte pair per sprite index, stored in _originXY.
            int pOffsetXY = 0x2B8C + _spriteIndex * 2;
            _originXY = new Point(ExtensionByte.ReadByteSigned(Game.AtariDisk, Game.AtariRamToDisk(pOffsetXY)), ExtensionByte.ReadByteSigned(Game.AtariDisk, Game.AtariRamToDisk(pOffsetXY + 1)));
        }

        public void sub_F6DC_InjuredInitMedic(Match match)
        {
            // Starts the injury sequence unless an earlier injured player is still busy. This
            // player takes its team's input slot and is snapped to even coordinates inside X 48 to
            // 592 and Y 48 to 1104. The ball is parked on the terrain center entity, the clock
            // pauses, and both medics appear.
            if (match._playerInjured != null) if (match._playerInjured.Bit0_IsBusy) return;
            if (Bit3_IsTeam1_IsElectrobounced)
                match.PlayerHavingInputTeam1 = this;
            else
                match.PlayerHavingInputTeam2 = this;
            _pOpcodes = 23410;
            _opcodeIndex = 0;
            _terrainXY.X &= 65534;
            _terrainXY.Y &= 65534;
            if (_terrainXY.X > 592)
                _terrainXY.X = 592;
            if (_terrainXY.X < 48)
                _terrainXY.X = 48;
            if (_terrainXY.Y < 48)
                _terrainXY.Y = 48;
            if (_terrainXY.Y > 1104)
                _terrainXY.Y = 1104;
            match._playerInjured = this;
            match.EntityHoldingBall = match.EntityTerrainCenter;
            match.EntityTerrainCenter.Bit0_IsBusy = true;
            match.EntityTerrainCenter._terrainXY = _terrainXY;
            match._medic1TargetXY = _terrainXY;
            match._medic2TargetXY = _terrainXY;
            match._injuryState = 0;

            Entity medic1 = match.EntityMedic1;
            Entity medic2 = match.EntityMedic2;
            medic1._terrainXY.Y = _terrainXY.Y;
            medic2._terrainXY.Y = _terrainXY.Y;
            // The medics start on the side of the field away from the player. The second medic's
            // target is 32 beyond the player toward them, and the first medic's target Y is 32
            // toward Y 576.
            if (_terrainXY.X <= 320)
            {
                medic2._terrainXY.X = 592;
                medic1._terrainXY.X = 560;
                match._medic1TargetXY.X = -26;
                match._medic2TargetXY.X += 32;
            }
            else
            {
                medic2._terrainXY.X = 48;
                medic1._terrainXY.X = 80;
                match._medic1TargetXY.X = 26;
                match._medic2TargetXY.X -= 32;
            }
            if (_terrainXY.Y <= 576)
                match._medic1TargetXY.Y += 32;
            else
                match._medic1TargetXY.Y -= 32;
            match.Bit7_IsClockPaused = true;
            match.Bit3_IsPlayerInjured = true;
            medic1.Bit7_IsInvisible = false;
            medic2.Bit7_IsInvisible = false;
            // The bonus points go to the side given by the negation of this player's Bit3 flag.
            match.IncScoreWithBonusPoints(!Bit3_IsTeam1_IsElectrobounced, 10);
        }

        /// <summary>
        /// During play, undoes a goalkeeper's step that would leave its zone's Y band. It also
        /// undoes all movement while token 55 is held by a player whose initialDir differs from
        /// this player's.
        /// </summary>
        private void sub_FB6C(Match match)
        {
            if (match.Bit7_IsClockPaused)
                return;
            if (Bit4_IsFalling)
                return;
            if (_attributes._pos == 0)
            {
                if (_velocityXY.Y > 0)
                {
                    if ((_terrainXY.Y + _velocityXY.Y) > _zoneXY2.Y)
                        _terrainXY.Y -= _velocityXY.Y;
                }
                else if (_velocityXY.Y < 0)
                {
                    if ((_terrainXY.Y + _velocityXY.Y) < _zoneXY1.Y)
                        _terrainXY.Y -= _velocityXY.Y;
                }
            }
            if (match._token._heldSpriteIndex != 55)
                return;
            if (match._token._holdingPlayer._attributes._initialDir == _attributes._initialDir)
                return;
            _terrainXY.X -= _velocityXY.X;
            _terrainXY.Y -= _velocityXY.Y;
        }

        /// <summary>
        /// Returns false only when token 56 is held and its holder's initialDir ^ 4 equals this
        /// player's initialDir.
        /// </summary>
        private bool sub_FBE4(Match match)
        {
            if (match._token._heldSpriteIndex != 56) return true;
            return (match._token._holdingPlayer._attributes._initialDir ^ 4) != _attributes._initialDir;
        }

        /// <summary>
        /// Returns true unless token 64 is held by a player with this player's initialDir.
        /// </summary>
        public bool sub_FC24(Match match)
        {
            if (match._token._heldSpriteIndex != 64) return true;
            return match._token._holdingPlayer._attributes._initialDir != _attributes._initialDir;
        }

        /// <summary>
        /// sub_FF3A
        /// </summary>
        private void sub_FF3A_UnequipEquipment(Match match)
        {
            // Drops carried equipment at the center of its 32-pixel cell: & 4064 clears the low
            // five bits, so X 150 becomes 128 + 16 = 144.
            if (_equipmentSpriteIndex == 0) return;
            Entity item = match.EntityItemEquipment;
            item.Bit7_IsInvisible = false;
            item._terrainXY.X = (_terrainXY.X & 4064) + 16;
            item._terrainXY.Y = (_terrainXY.Y & 4064) + 16;
            match._equipmentOnFloorSpriteIndex = _equipmentSpriteIndex;
            // The equipment maps to one stat index, 0 to 7 from agr to int, and any other index
            // throws.
            int attributeIndex = Entity.GetAttributeIndexFromEquipment(_equipmentSpriteIndex - 80) - 72;
            if (attributeIndex == 0) UnequipEquipment_Helper(ref _attributes._agr, ref _agrTemp, this);
            else if (attributeIndex == 1) UnequipEquipment_Helper(ref _attributes._att, ref _attTemp, this);
            else if (attributeIndex == 2) UnequipEquipment_Helper(ref _attributes._def, ref _defTemp, this);
            else if (attributeIndex == 3) UnequipEquipment_Helper(ref _attributes._spd, ref _spdTemp, this);
            else if (attributeIndex == 4) UnequipEquipment_Helper(ref _attributes._thr, ref _thrTemp, this);
            else if (attributeIndex == 5) UnequipEquipment_Helper(ref _attributes._pow, ref _powTemp, this);
            else if (attributeIndex == 6) UnequipEquipment_Helper(ref _attributes._sta, ref _staTemp, this);
            else if (attributeIndex == 7) UnequipEquipment_Helper(ref _attributes._int, ref _intTemp, this);
            else throw new Exception();
            _equipmentSpriteIndex = 0;
            _equipmentBackupAttribute = 0;
            // When no pickups remain, the equipment item is reinitialised.
            if (match._equipmentNbPickupRemaining == 0)
                match.EntityItemEquipment.InitItemEquipment(match);
        }

        /// <summary>
        /// With no stat backup active (Temp is 0), the stat returns to its pre-equipment value.
        /// With one active, the stat takes _equipmentBackupAttributeTemp and the Temp slot takes
        /// _equipmentBackupAttribute, so the later restore returns the pre-equipment value.
        /// </summary>
        private static void UnequipEquipment_Helper(ref int attribute, ref int attributeTemp, Player player)
        {
            if (attributeTemp != 0)
            {
                attribute = player._equipmentBackupAttributeTemp;
                attributeTemp = player._equipmentBackupAttribute;
            }
            else
                attribute = player._equipmentBackupAttribute;
        }

        /// <summary>
        /// sub_10045
        /// </summary>
        public void BackupAttributesAgrEtcAndSetValue(int value)
        {
            // Saves all eight stats into the Temp fields and forces them to one value. Pair it
            // with RestoreAttributesAgrEtc; a second call before restoring would save the forced
            // values instead.
            _agrTemp = _attributes._agr;
            _attributes._agr = value;

            _attTemp = _attributes._att;
            _attributes._att = value;

            _defTemp = _attributes._def;
            _attributes._def = value;

            _spdTemp = _attributes._spd;
            _attributes._spd = value;

            _thrTemp = _attributes._thr;
            _attributes._thr = value;

            _powTemp = _attributes._pow;
            _attributes._pow = value;

            _staTemp = _attributes._sta;
            _attributes._sta = value;

            _intTemp = _attributes._int;
            _attributes._int = value;
        }

        /// <summary>
        /// sub_10099
        /// </summary>
        public void RestoreAttributesAgrEtc()
        {
            // Restores the eight stats and zeroes the Temp fields, which marks the backup as
            // inactive.
            _attributes._agr = _agrTemp;
            _agrTemp = 0;

            _attributes._att = _attTemp;
            _attTemp = 0;

            _attributes._def = _defTemp;
            _defTemp = 0;

            _attributes._spd = _spdTemp;
            _spdTemp = 0;

            _attributes._thr = _thrTemp;
            _thrTemp = 0;

            _attributes._pow = _powTemp;
            _powTemp = 0;

            _attributes._sta = _staTemp;
            _staTemp = 0;

            _attributes._int = _intTemp;
            _intTemp = 0;
        }

        /// <summary>
        /// sub_100F1
        /// </summary>
        public void BackupAttributeSpdAndSet100()
        {
            // Saves speed and sets it to 100, the first speed table entry and the lowest velocity
            // tier; RestoreAttributeSpd undoes it.
            _spdTemp = _attributes._spd;
            _attributes._spd = 100;
        }

        /// <summary>
        /// sub_100FF
        /// </summary>
        public void RestoreAttributeSpd()
        {
            _attributes._spd = _spdTemp;
            _spdTemp = 0;
        }

        /// <summary>
        /// The floor of 100 keeps each table index, (stat − 100) / 10, from going negative after
        /// damage.
        /// </summary>
        private void ReduceAttribute(ref int attribute, int amount)
        {
            attribute = attribute - amount;
            if (attribute <= 100)
                attribute = 100;
        }

        /// <summary>
        /// CalcBonusFromInt2
        /// </summary>
        public int CalcBonusFromInt2()
        {
            // Lead shift for sub_E7F6, read from the same int table as GetBonusFromInt02.
            int index = (_attributes._int - 100) / 10;
            int address = 0x542 + index; // 1346
            return ExtensionByte.ReadByte(Game.AtariDisk, Game.AtariRamToDisk(address));
        }

        public Attributes GetPersonAttributes(Match match)
        {
            return match.GetPersonAttributes(_personAttributesIndex, _personAttributesType);
        }

        public static void InitPresentationXY(Match match)
        {
            // Captures the 18 player positions the first time only, team 1 into slots 0 to 8 and
            // team 2 after them. The array is static, so later calls reuse that first snapshot.
            if (_presentationXY != null) return;
            _presentationXY = new Point[18];
            int i = 0;
            foreach (var player in match.PlayersTeam1)
                _presentationXY[i++] = player._terrainXY;
            foreach (var player in match.PlayersTeam2)
                _presentationXY[i++] = player._terrainXY;
        }

        public static Point GetPresentationXY(int presentationIndex)
        {
            // InitPresentationXY must have run before this is called.
            return _presentationXY[presentationIndex];
        }

        public static Point GetBallDeltasXY(int spriteIndex)
        {
            // Reads a signed byte pair per sprite index from Game.AtariDisk.
            int address = 0x2AA2 + spriteIndex * 2;
            return new Point(
                ExtensionByte.ReadByteSigned(Game.AtariDisk, Game.AtariRamToDisk(address)),
                ExtensionByte.ReadByteSigned(Game.AtariDisk, Game.AtariRamToDisk(address + 1)));
        }

        public static int GetBonusFromInt02(int index)
        {
            int address = 0x542 + index; // 1346
            return ExtensionByte.ReadByte(Game.AtariDisk, Game.AtariRamToDisk(address));
        }

        /// <summary>
        /// Struct size
        /// </summary>
        public static int Size
        {
            // Must equal the number of bytes the constructor consumes.
            get { return 0x72; }
        }

        /// <summary>
        /// Dump
        /// </summary>
        public void Dump()
        {
            // Prints the record in on-disk field order, with the zone as X1, X2, Y1, Y2. The
            // printed number adds 9 for a player whose Bit3 flag is clear.
            Console.WriteLine("Player {1} ({2}): {0:X8}", Game.AtariDiskToRam(_offset), _index, _index + (Bit3_IsTeam1_IsElectrobounced ? 0 : 9));
            base.Dump();
            Console.Write("{0:X4} ", _distanceToBall);
            Console.Write("{0:X4} ", _targetXY.X);
            Console.Write("{0:X4} ", _targetXY.Y);
            Console.Write("{0:X4}  <- Player", _launchXY.X);
            Console.WriteLine();
            Console.Write("{0:X4} ", _launchXY.Y);
            Console.Write("{0:X4} ", _zoneCenterXY.X);
            Console.Write("{0:X4} ", _zoneCenterXY.Y);
            Console.Write("{0:X4} ", _zoneXY1.X);
            Console.WriteLine();
            Console.Write("{0:X4} ", _zoneXY2.X);
            Console.Write("{0:X4} ", _zoneXY1.Y);
            Console.Write("{0:X4} ", _zoneXY2.Y);
            Console.Write("{0:X2} ", _timeInPossession);
            Console.Write("{0:X2} ", _goalsScored);
            Console.WriteLine();
            Console.Write("{0:X2} ", _successfulTackles);
            Console.Write("{0:X2} ", _goalsSaved);
            Console.Write("{0:X2} ", _substitutions);
            Console.Write("{0:X2} ", _random);
            Console.Write("{0:X2} ", _bonusFromSpd);
            _attributes.Dump();
            Console.Write("{0:X2} ", _agrTemp);
            Console.Write("{0:X2} ", _attTemp);
            Console.Write("{0:X2} ", _defTemp);
            Console.Write("{0:X2} ", _spdTemp);
            Console.Write("{0:X2} ", _thrTemp);
            Console.Write("{0:X2} ", _powTemp);
            Console.Write("{0:X2} ", _staTemp);
            Console.Write("{0:X2} ", _intTemp);
            Console.WriteLine();
            Console.Write("{0:X2} ", _equipmentSpriteIndex);
            Console.Write("{0:X2} ", _equipmentBackupAttribute);
            Console.Write("{0:X2} ", _equipmentBackupAttributeTemp);
            Console.Write("{0:X2} ", _field_5B_b);
            Console.Write("{0:X8} ", _pPersonAttributes);
            Console.WriteLine();
            for (int i = 0; i < 9; i++) Console.Write("{0:X4} ", _distanceToOpposingPlayers[i]);
            Console.WriteLine();
        }

        public static void DumpAllPlayers()
        {
            foreach (var player in Match.Instance.PlayersTeam1)
                player.Dump();
            foreach (var player in Match.Instance.PlayersTeam2)
                player.Dump();
        }

        /// <summary>
        /// Shared by all players; it stays null until InitPresentationXY fills it.
        /// </summary>
        public static Point[] _presentationXY = null;
    }
}
