/*
 * Parses a 40-byte entity record from the game's disk image and runs that entity's per-frame logic
 * against a Match. The constructor reads pointers, size, position, velocity, animation state and a
 * packed flag byte. ExecuteOpcode walks a list of 16-bit words at _pOpcodes, where ordinary words
 * are sprite indices and words of 0x8000 and above are control codes. The coin, token and
 * equipment handlers count _timer down, reveal the item, and then hand a reward to the input
 * player of either team who comes within 16 units; the item is then hidden again or re-rolled.
 * Identity checks such as IsBall compare _offset with fixed addresses passed through
 * Game.AtariRamToDisk, so they depend on where the record was read from.
 */
using System;
using System.Collections.Specialized;
using System.Drawing;

namespace Speedball2
{
    // Opcodes data copy
    // typePPlayer 40 bytes total
    public class Entity
    {
        /// <summary>
        /// Disk offset the record was read from. IsBall, IsItem1, IsPlayerOrMedic and the other
        /// identity properties compare this value against translated fixed addresses.
        /// </summary>
        public int _offset;
        /// <summary>
        /// The same position translated back by Game.AtariDiskToRam.
        /// </summary>
        public int _offsetRam;

        /// <summary>
        /// Draw compares this address with four fixed values to choose a sprite bank, and throws
        /// for any other value.
        /// </summary>
        public int _pGfx;
        public int _pFunctionDraw;
        /// <summary>
        /// Handler address. The execute methods compare it with a fixed value before dispatching,
        /// and ExecuteOpcode overwrites it when it hits code 0xfffb or 0xfffd.
        /// </summary>
        public int _pThink;
        /// <summary>
        /// RAM address of a list of 16-bit words. Word n is read from _pOpcodes + n * 2 after
        /// translation with Game.AtariRamToDisk.
        /// </summary>
        public int _pOpcodes;

        public int _width;
        public int _height;
        /// <summary>
        /// Pitch position. MoveAndHandleWallsAndBounce keeps X between margin and 640 - margin, and
        /// Y between margin and 1152 - margin.
        /// </summary>
        public Point _terrainXY;
        /// <summary>
        /// Added to _terrainXY on each move. For the ball, UpdateBallVelocity moves each axis one
        /// step toward zero per call.
        /// </summary>
        public Point _velocityXY;

        /// <summary>
        /// Word index into the list at _pOpcodes. After each ExecuteOpcode call it points at the
        /// next sprite word.
        /// </summary>
        public int _opcodeIndex;
        public int _dir;
        /// <summary>
        /// The constructor requires this to be zero. Items use it as a countdown before they are
        /// revealed, and the ball uses it as a slowdown counter.
        /// </summary>
        public int _timer;

        public int _spriteIndex;
        /// <summary>
        /// Holds the eight flag bits from record byte 34, addressed through the masks stored in the
        /// _bit fields below.
        /// </summary>
        public BitVector32 _flags;
        public int _field_23_b;
        /// <summary>
        /// Signed offset. Draw adds it to the screen position, and CalcVector and CalcBoxDistance
        /// add its Y part.
        /// </summary>
        public Point _originXY;

        /// <summary>
        /// Per-instance BitVector32 masks: bit n of the flag byte uses mask 1 &lt;&lt; n. They stay
        /// 0 until the constructor builds them, so the Bit properties only work after construction.
        /// </summary>
        public int _bit0_isBusy;
        public int _bit1_isJumping;
        public int _bit2_isThrowing;
        public int _bit3_IsTeam1_IsElectrobounced;
        public int _bit4_isFalling;
        public int _bit5_isTackling_isBlocking;
        public int _bit6_isOffscreen;
        public int _bit7_isInvisible;

        /// <summary>
        /// Reads the fields in record order, advancing offset by each field's size. The reads total
        /// Size, which is 40 bytes.
        /// </summary>
        public Entity(byte[] bytes, int offset)
        {
            _offset = offset;
            _offsetRam = Game.AtariDiskToRam(offset);
            // The four 4-byte pointers come first, at record bytes 0 to 15.
            _pGfx = (int)bytes.ReadLong(offset);
            offset += 4;

            _pFunctionDraw = (int)bytes.ReadLong(offset);
            offset += 4; //  Fonction de dessin

            _pThink = (int)bytes.ReadLong(offset);
            offset += 4;

            _pOpcodes = (int)bytes.ReadLong(offset);
            offset += 4; // Commandes d'animation de pPlayer

            _width = bytes.ReadWord(offset);
            offset += 2;

            _height = bytes.ReadWord(offset);
            offset += 2;

            // X is read before Y, both as unsigned words.
            _terrainXY = new Point(bytes.ReadWord(offset), bytes.ReadWord(offset + 2));
            offset += 4;

            _velocityXY = new Point(bytes.ReadWord(offset), bytes.ReadWord(offset + 2));
            offset += 4;

            _opcodeIndex = bytes.ReadWord(offset);
            offset += 2;
            // Direction and timer are single bytes at record bytes 28 and 29.
            _dir = bytes.ReadByte(offset++);
            _timer = bytes.ReadByte(offset++);
            _spriteIndex = bytes.ReadWord(offset);
            offset += 2;

            // Each bit n of this byte is copied to mask n, in order, so _flags.Data ends up equal
            // to the byte. For example, 0x81 sets only busy and invisible.
            int inputFlagsByte = bytes.ReadByte(offset++);
            _bit0_isBusy = BitVector32.CreateMask();
            _bit1_isJumping = BitVector32.CreateMask(_bit0_isBusy);
            _bit2_isThrowing = BitVector32.CreateMask(_bit1_isJumping);
            _bit3_IsTeam1_IsElectrobounced = BitVector32.CreateMask(_bit2_isThrowing);
            _bit4_isFalling = BitVector32.CreateMask(_bit3_IsTeam1_IsElectrobounced);
            _bit5_isTackling_isBlocking = BitVector32.CreateMask(_bit4_isFalling);
            _bit6_isOffscreen = BitVector32.CreateMask(_bit5_isTackling_isBlocking);
            _bit7_isInvisible = BitVector32.CreateMask(_bit6_isOffscreen);
            _flags[_bit0_isBusy] = (inputFlagsByte & 1) == 1;
            _flags[_bit1_isJumping] = ((inputFlagsByte >> 1) & 1) == 1;
            _flags[_bit2_isThrowing] = ((inputFlagsByte >> 2) & 1) == 1;
            _flags[_bit3_IsTeam1_IsElectrobounced] = ((inputFlagsByte >> 3) & 1) == 1;
            _flags[_bit4_isFalling] = ((inputFlagsByte >> 4) & 1) == 1;
            _flags[_bit5_isTackling_isBlocking] = ((inputFlagsByte >> 5) & 1) == 1;
            _flags[_bit6_isOffscreen] = ((inputFlagsByte >> 6) & 1) == 1;
            _flags[_bit7_isInvisible] = ((inputFlagsByte >> 7) & 1) == 1;
            _field_23_b = bytes.ReadByte(offset++);
            // Read as signed words, so the origin offset can be negative, unlike the terrain
            // position.
            _originXY = new Point(bytes.ReadWordSigned(offset), bytes.ReadWordSigned(offset + 2));
            offset += 4;

            // Sanity checks on the parsed record: the timer must start at 0 and the width must be
            // a multiple of 8.
            if (_timer != 0) throw new Exception();
            if (_width % 8 != 0) throw new Exception();
            if (_width != _height)
            {
                // When width and height differ, this confirms the reads consumed exactly Size
                // bytes.
                if (offset - _offset != Entity.Size) throw new Exception();
            }
        }

        /// <summary>
        /// Shows the word at _opcodeIndex as the sprite, then looks at the following word. A plain
        /// sprite word is left for the next call. For example, with the list [5, 6, 0xffff]
        /// starting at index 0, the first call shows 5 and moves to index 1. The next call shows 6,
        /// reads 0xffff and rewinds to 0.
        /// </summary>
        public void ExecuteOpcode(Match match)
        {
            // Hidden entities keep both their sprite and their index frozen.
            if (Bit7_IsInvisible) return;

            if (_opcodeIndex < 0) throw new Exception();

            _spriteIndex = Game.AtariDisk.ReadWord(Game.AtariRamToDisk(_pOpcodes + (_opcodeIndex * 2)));
            // The current word must be a sprite, never a control code.
            if (_spriteIndex >= 0x8000) throw new Exception();

            _opcodeIndex++;
            int opcode2 = Game.AtariDisk.ReadWord(Game.AtariRamToDisk(_pOpcodes + (_opcodeIndex * 2)));
            if (opcode2 == 0xffff) // $ffff
            {
                // 0xffff loops the animation back to its first word.
                _opcodeIndex = 0; // reverse index
            }
            else if (opcode2 == 0xfffe) // $fffe
            {
                // 0xfffe steps back onto the last sprite, so it repeats on every later call. With
                // [5, 6, 0xfffe], sprite 6 stays.
                _opcodeIndex--; // index--
            }
            else if (opcode2 == 0xfffb)
            {
                _velocityXY.X = 0;
                _velocityXY.Y = 0;

                // 0xfffb ends the action: the index steps back as for 0xfffe, motion stops, the
                // action flags are cleared and the handler is set to a fixed address.
                _opcodeIndex--;
                Bit1_IsJumping = false;
                Bit2_IsThrowing = false;
                Bit4_IsFalling = false;
                Bit5_IsTackling_IsBlocking = false;
                _pThink = 62276;
                // GetPlayer throws unless this entity is a Player, so this branch only works for
                // Player instances.
                Player player = this.GetPlayer;
                if (player._attributes._health != 0)
                {
                    // A player with health left switches to a fixed opcode list from its start and
                    // is no longer busy. A player at zero health goes to the medic routine
                    // instead.
                    _pOpcodes = 23410;
                    _opcodeIndex = 0;
                    Bit0_IsBusy = false;
                }
                else player.sub_F6DC_InjuredInitMedic(match);
            }
            else if (opcode2 == 0xfffd)
            {
                // Loop think
                _pThink = 61970;

                // This test reads Bit2_IsThrowing before it is cleared below, so the handler
                // chosen depends on whether the finished animation was a throw.
                if (this != match.EntityHoldingBall)
                    if (!Bit2_IsThrowing)
                        _pThink = 60282;

                Bit0_IsBusy = false;
                Bit1_IsJumping = false;
                Bit2_IsThrowing = false;
                Bit4_IsFalling = false;
                Bit5_IsTackling_IsBlocking = false;
            }
            else if (opcode2 == 0xfffc)
            {
                // 0xfffc hides the entity and rewinds it. Later calls return at the invisibility
                // check until something clears Bit7.
                Bit7_IsInvisible = true;
                _opcodeIndex = 0;
            }
        }

        /// <summary>
        /// Re-rolls the coin's position, hides it, and sets the countdown that sub_D214 runs before
        /// showing it again.
        /// </summary>
        public void InitItemCoins()
        {
            CalcItemCoinsNewTerrainXY();

            Bit7_IsInvisible = true;
            _timer = 32 + Game.myRandom.NextByte(31);
        }

        /// <summary>
        /// Places the coin by its identity. Item1 and Item3 take X in the lower band starting at
        /// 80, while other entities add 256. Entities at offsets above the 18610 address add 512 to
        /// Y.
        /// </summary>
        private void CalcItemCoinsNewTerrainXY()
        {
            int x = 80 + Game.myRandom.NextWord(224);
            if (!IsItem1 && !IsItem3)
                x += 256;

            int y = 80 + Game.myRandom.NextWord(480);
            if (IsItem34567)
                y += 512;


            _terrainXY = new Point(x, y);
        }

        /// <summary>
        /// Token X and Y both start at 80 plus a random word bounded by 480. Every token except
        /// Item5 adds 512 to Y.
        /// </summary>
        private void CalcItemTokenNewTerrainXY()
        {
            int x = 80 + Game.myRandom.NextWord(480);
            int y = 80 + Game.myRandom.NextWord(480);
            if (!this.IsItem5)
                y += 512;
            _terrainXY = new Point(x, y);
        }


        /// <summary>
        /// Re-rolls position, countdown and sprite, and leaves the token hidden until sub_D272's
        /// countdown ends.
        /// </summary>
        public void InitItemToken(GameTypeEnum gameType)
        {
            CalcItemTokenNewTerrainXY();

            Bit7_IsInvisible = true;

            int spriteToken;
            while (true)
            {
                {
                    long random = Game.myRandom.Next();

                    // Takes the low 7 bits of one random value for the timer (128 to 255) and bits
                    // 16 to 19 for the sprite (55 to 70). For example, random 0x30045 gives timer
                    // 128 + 69 = 197 and sprite 55 + 3 = 58.
                    _timer = 128 + ((int)random & 127);
                    random >>= 16;

                    spriteToken = 55 + ((int)random & 15);
                }

                // Draws again for sprite 67 and above. The accepted sprites are 55 to 66, and
                // sprite 56 is only accepted in a TwoPlayers game.
                if (spriteToken == 67)
                    continue;

                // 2_player
                if (spriteToken == 56)
                {
                    if (gameType != GameTypeEnum.TwoPlayers)
                        continue;
                }

                if (spriteToken > 67)
                    continue;

                break;
            }

            // The chosen sprite picks the effect in sub_FC9C_Think_Token, which subtracts 55.
            _spriteIndex = spriteToken;
        }


        // a550
        private void CalcItemEquipmentNewTerrainXY()
        {
            // Equipment can land on either half of the pitch, because Y is drawn over 480 + 512 in
            // one range.
            int x = 80 + Game.myRandom.NextWord(480);
            int y = 80 + Game.myRandom.NextWord(480+512);

            _terrainXY = new Point(x, y);
        }


        /// <summary>
        /// Must be called on the match's equipment entity. It hides the entity, sets a countdown
        /// from the low random byte (0 to 255) and a sprite of 80 plus random bits 16 to 18 (80 to
        /// 87). It then publishes the sprite to the match and allows two pickups.
        /// </summary>
        public void InitItemEquipment(Match match)
        {
            if (this != match.EntityItemEquipment) throw new Exception();

            CalcItemEquipmentNewTerrainXY();

            Bit7_IsInvisible = true;

            long random = Game.myRandom.Next();

            _timer = (int)random & 255;
            random >>= 16;

            _spriteIndex = 80 + ((int)random & 7);

            // A nonzero value here lets sub_D2A4 run the equipment. Picking the equipment up sets
            // it back to 0.
            match._equipmentOnFloorSpriteIndex = _spriteIndex;
            match._equipmentNbPickupRemaining = 2;
        }


        // sb_B010
        public void InitScoreMultiplier(int spriteIndex)
        {
            // Sets the sprite and leaves the entity hidden.
            _spriteIndex = spriteIndex;
            Bit7_IsInvisible = true;
        }

        // playerRandomWalk_AA56
        public void MoveAndHandleWallsAndBounce(int margin)
        {
            // Hidden entities do not move.
            if (Bit7_IsInvisible) return;

            // Clamps X into [margin, 640 - margin] before adding the velocity, then does the same
            // for Y with 1152. Only the ball reflects its velocity and mirrors _dir; other
            // entities are clamped but keep their velocity. For example, with margin 16, X 630 and
            // velocity 5, the ball goes to 624, its velocity becomes -5, and it ends at 619. A
            // non-ball ends at 629.
            bool isCollision = false;

            Point velocity = _velocityXY;

            if ((640 - margin) < _terrainXY.X)
            {
                isCollision = true;
                _terrainXY.X = 640 - margin;
            }
            else if (margin > _terrainXY.X)
            {
                _terrainXY.X = margin;
                isCollision = true;
            }

            // bounce back ball X
            if (isCollision)
            {
                if (IsBall)
                {
                    velocity.X = -velocity.X;
                    _dir = Match.GetMirrorXFromDir(_dir);
                }
            }
            _velocityXY.X = velocity.X;
            _terrainXY.X += velocity.X;

            isCollision = false;

            velocity = _velocityXY;

            if ((1152 - margin) < _terrainXY.Y)
            {
                isCollision = true;
                _terrainXY.Y = 1152 - margin;
            }
            else if (margin > _terrainXY.Y)
            {
                _terrainXY.Y = margin;
                isCollision = true;
            }

            // bounce back ball Y
            if (isCollision)
            {
                if (IsBall)
                {
                    velocity.Y = -velocity.Y;
                    _dir = Match.GetMirrorYFromDir(_dir);

                    // A Y bounce keeps the larger half of the ball timer, for example 7 - 3 = 4.
                    _timer -= _timer / 2;
                }
            }
            _velocityXY.Y = velocity.Y;
            _terrainXY.Y += velocity.Y;
        }

        // sub_F090_makeballBounce
        public void UpdateBallVelocity(Match match)
        {
            // Only valid for the ball. It runs when the clock is paused or nobody holds the ball,
            // and never while the ball is in the score multiplier.
            if (!IsBall) throw new Exception();

            // if clock not paused and player holding the ball
            // return;
            if (!match.Bit7_IsClockPaused)
                if (match.EntityHoldingBall != null)
                    return;

            // if ball scoring multiplier do nothing
            if (match.Bit2_IsBallInScoreMultiplier)
                return;

            // if ball velocity == 0
            if (_velocityXY == Point.Empty)
            {
                // A stationary ball drops Bit3, which Draw uses to switch to the sprite 11 places
                // on.
                Bit3_IsTeam1_IsElectrobounced = false;
            }
            else
            {
                // if velocity Y != 0
                // if terrainXY.Y < 48 or > 1104 do nothing
                if (_velocityXY.Y != 0)
                {
                    // While the ball moves vertically within 48 of either end of the 1152-high
                    // pitch, it keeps its speed.
                    if (_terrainXY.Y < 48)
                        return;

                    if (_terrainXY.Y > 1104)
                        return;
                }

                if (_timer != 0)
                {
                    // While BallSpeed is at most the timer, the step only counts the timer
                    // down. Otherwise BallSpeed is cut to three quarters (integer division, for
                    // example 20 becomes 15) and the ball slows.
                    if (match.BallSpeed <= _timer)
                    {
                        if (_timer != 0)
                            _timer--;

                        return;
                    }

                    match.BallSpeed = match.BallSpeed / 2 + match.BallSpeed / 4;
                }

                // Each axis moves one step toward zero. A step that would reach zero is only
                // stored when _spriteIndex is 0; otherwise a speed of 1 or -1 remains.
                int velocity = _velocityXY.X;

                if (velocity != 0)
                {
                    if (velocity > 0) velocity -= 1;
                    else velocity += 1;

                    if (velocity != 0 || _spriteIndex == 0)
                        _velocityXY.X = velocity;
                }

                velocity = _velocityXY.Y;

                if (velocity != 0)
                {
                    if (velocity > 0) velocity -= 1;
                    else velocity += 1;

                    if (velocity != 0 || _spriteIndex == 0)
                        _velocityXY.Y = velocity;
                }

                if (_timer != 0)
                    _timer--;
            }
        }

        // writeEntityDist
        public void UpdateDistanceBallToPlayers(Match match, Player[] players)
        {
            // Must be called on the ball or on the entity holding it. Each player gets its
            // distance from this position and a fresh on-screen flag, and the component vector is
            // discarded.
            if (this != match.EntityBall &&
                this != match.EntityHoldingBall) throw new Exception();

            foreach (Player player in players)
            {
                Point vector;
                player._distanceToBall = player.CalcVector(_terrainXY, out vector);
                player.SetOnOffScreen(match);
            }
        }

        // SetPlayerFrame
        public void SetOnOffScreen(Match match)
        {
            // Offscreen is set first and only cleared when the entity is visible and its offset
            // from the scroll lies within 0 to 320 in X and 0 to 184 in Y.
            Bit6_IsOffscreen = true;

            if (Bit7_IsInvisible) return;
            if ((_terrainXY.Y - match.ScrollXY.Y) < 0) return;
            if ((_terrainXY.Y - match.ScrollXY.Y) > (200 - 16)) return;
            if ((_terrainXY.X - match.ScrollXY.X) < 0) return;
            if ((_terrainXY.X - match.ScrollXY.X) > (384 - 64)) return;

            Bit6_IsOffscreen = false;
            return;
        }

        // sub_E03C_Draw_Entities
        public void Draw(Graphics g, Point scrollXY)
        {
            if (Bit7_IsInvisible) return;

            // Converts the centre position to a top-left screen position. For example, with origin
            // 0, terrain X 200, scroll 100 and width 16, x = 92.
            int x = _originXY.X + _terrainXY.X - scrollXY.X - _width / 2;
            int y = _originXY.Y + _terrainXY.Y - scrollXY.Y - _height / 2;

            int spriteIndex = _spriteIndex;
            if (IsBall)
            {
                if (Bit3_IsTeam1_IsElectrobounced)
                    spriteIndex += 11;
            }

            BankEnum sprBank;

            // The graphics pointer selects the bank. Players and medics with Bit3 set use the blue
            // player bank.
            if (_pGfx == 103402)
            {
                sprBank = BankEnum.Entities;
            }
            else if (_pGfx == 114922)
            {
                if (IsPlayerOrMedic && Bit3_IsTeam1_IsElectrobounced)
                {
                    sprBank = BankEnum.PlayersSprBlue;
                }
                else
                {
                    sprBank = BankEnum.PlayersSpr;
                }
            }
            else if (_pGfx == 181482)
            {
                sprBank = BankEnum.PlayersSpr;
                // This graphics pointer shares the player bank, starting 130 sprites in.
                spriteIndex += 130;
            }
            else if (_pGfx == 341994)
            {
                sprBank = BankEnum.PitchDat;
            }
            else
            {
                throw new Exception();
            }

            var list = SpriteManager.GetBank(sprBank);

            // For VersionEnum.Amiga the banks are indexed differently. Player sprites from 135 on
            // move up one, except for electrobounce entities. Entity sprites above 67 move down
            // one, so 70 becomes 69, and 67 itself is not allowed.
            if (SpriteManager.Version == VersionEnum.Amiga)
            {
                if (sprBank == BankEnum.PlayersSpr)
                    if (spriteIndex >= 135)
                        if (!IsElectrobounce)
                            spriteIndex++;

                // Item
                if (sprBank == BankEnum.Entities)
                {
                    if (spriteIndex == 67)
                        throw new Exception();
                    if (67 <= spriteIndex)
                        spriteIndex--;
                }
            }

            g.DrawImage(list[spriteIndex], x, y);
        }

        /// <summary>
        /// Each Bit property reads or writes one bit of _flags through the mask built in the
        /// constructor.
        /// </summary>
        public bool Bit0_IsBusy
        {
            get { return _flags[_bit0_isBusy]; }
            set { _flags[_bit0_isBusy] = value; }
        }

        public bool Bit1_IsJumping
        {
            get { return _flags[_bit1_isJumping]; }
            set { _flags[_bit1_isJumping] = value; }
        }

        public bool Bit2_IsThrowing
        {
            get { return _flags[_bit2_isThrowing]; }
            set { _flags[_bit2_isThrowing] = value; }
        }

        public bool Bit3_IsTeam1_IsElectrobounced
        {
            get { return _flags[_bit3_IsTeam1_IsElectrobounced]; }
            set { _flags[_bit3_IsTeam1_IsElectrobounced] = value; }
        }

        public bool Bit4_IsFalling
        {
            get { return _flags[_bit4_isFalling]; }
            set { _flags[_bit4_isFalling] = value; }
        }

        public bool Bit5_IsTackling_IsBlocking
        {
            get { return _flags[_bit5_isTackling_isBlocking]; }
            set { _flags[_bit5_isTackling_isBlocking] = value; }
        }

        public bool Bit6_IsOffscreen
        {
            get { return _flags[_bit6_isOffscreen]; }
            set { _flags[_bit6_isOffscreen] = value; }
        }

        public bool Bit7_IsInvisible
        {
            get { return _flags[_bit7_isInvisible]; }
            set { _flags[_bit7_isInvisible] = value; }
        }

        public Point TerrainXY { get { return _terrainXY; } set { _terrainXY = value; } }


        /// <summary>
        /// Identity is positional: only the record read from this one address counts as the ball.
        /// </summary>
        public bool IsBall
        {
            get
            {
                return _offset == Game.AtariRamToDisk(18450);
            }
        }

        public bool IsPlayerOrMedic
        {
            get
            {
                // Players and medics are the records in a half-open address range. The
                // electrobounce range just below it ends where this one starts.
                return (_offset >= Game.AtariRamToDisk(19378) && _offset < Game.AtariRamToDisk(21510));
            }
        }

        public bool IsElectrobounce
        {
            get { return _offset >= Game.AtariRamToDisk(19294) && _offset < Game.AtariRamToDisk(19378); }
        }

        public bool IsItem1 { get { return _offset == Game.AtariRamToDisk(18570); } }
        public bool IsItem3 { get { return _offset == Game.AtariRamToDisk(18650); } }
        public bool IsItem5 { get { return _offset == Game.AtariRamToDisk(18730); } }

        public bool IsItem34567
        {
            get
            {
                // True for any entity read from beyond this address, not only the coin items.
                return _offset > Game.AtariRamToDisk(18610);
            }
        }

        public Player GetPlayer
        {
            get
            {
                // Casts when the runtime type is Player, otherwise throws.
                if (this is Player) return (Player)this;
                else throw new Exception();
            }
        }

        /// <summary>
        /// While the clock runs, a hidden coin counts its timer down and is revealed when it
        /// reaches zero, then its handler runs. ExecuteOpcode is called even when the clock is
        /// paused.
        /// </summary>
        public void sub_D214_ExecuteOpcodeCoins(Match match)
        {
            // Exit when pause
            if (!match.Bit7_IsClockPaused)
            {
                if (Bit7_IsInvisible)
                {
                    _timer--;
                    if (_timer != 0)
                    {
                        return;
                    }
                    else
                    {
                        // At zero the coin stays hidden if team 1 has reached its credit cap and
                        // either the game is not TwoPlayers or team 2 has also reached its cap.
                        if (match._creditsEarnedTeam1 >= match._maxCreditsEarnableTeam1)
                        {
                            if (match.GameType != GameTypeEnum.TwoPlayers)
                                return;

                            if (match._creditsEarnedTeam2 >= match._maxCreditsEarnableTeam2)
                                return;
                        }

                        Bit7_IsInvisible = false;
                    }
                }

                // Handler
                if (_pThink == 64572)
                {
                    sub_FC3C_Think_Coins(match);
                }
                else
                    throw new Exception();
            }


            ExecuteOpcode(match);
        }



        /// <summary>
        /// Sets one horizontal and one vertical bit from the signs of the difference. An axis whose
        /// coordinates are equal sets no bit, so a target on this position gives empty bits.
        /// </summary>
        public DirBits GetDirBitsToTargetSimple(Point targetXY)
        {
            DirBits dirBits = new DirBits();

            if (targetXY.X != _terrainXY.X)
            {
                if (targetXY.X > _terrainXY.X)
                {
                    dirBits.Bit3_IsRight = true;
                }
                else
                {
                    dirBits.Bit2_IsLeft = true;
                }
            }

            if (targetXY.Y != _terrainXY.Y)
            {
                if (targetXY.Y > _terrainXY.Y)
                {
                    dirBits.Bit1_IsDown = true;
                }
                else
                {
                    dirBits.Bit0_IsUp = true;
                }
            }

            return dirBits;
        }


        public void sub_F5A8_SetOpcodesAndVelocityFromDir(int pOpcodesList, int velocity)
        {
            // Looks up the opcode list in a table of 4-byte pointers indexed by _dir. A zero
            // pointer throws.
            _pOpcodes = (int)Game.AtariDisk.ReadLong(Game.AtariRamToDisk(pOpcodesList + _dir * 4));
            if (_pOpcodes == 0) throw new Exception();

            _velocityXY = Match.GetVelocityXYFromDir(_dir, velocity);
        }


        // Coins fonction
        private void sub_FC3C_Think_Coins(Match match)
        {
            // Team 1 is checked first, so when both input players are within 16, team 1 gets the
            // credits. After a pickup the coin is re-rolled and hidden.
            if (CalcDistanceToEntity_Lesser16(match.PlayerHavingInputTeam1) <= 16)
            {
                match._creditsEarnedTeam1 += match._coinsCredits;
            }
            else
            {
                if (CalcDistanceToEntity_Lesser16(match.PlayerHavingInputTeam2) <= 16)
                {
                    match._creditsEarnedTeam2 += match._coinsCredits;
                }
                else
                {
                    return;
                }
            }

            InitItemCoins();
        }



        /// <summary>
        /// Counts a nonzero timer down to zero, then shows the token and runs its handler every
        /// call while the clock runs.
        /// </summary>
        public void sub_D272_ExecuteOpcodeToken(Match match)
        {
            // Exit when pause
            if (match.Bit7_IsClockPaused) return;

            // Exit when invisible
            if (_timer != 0)
            {
                _timer--;
                if (_timer != 0) return;
            }

            Bit7_IsInvisible = false;


            // Handler
            if (_pThink == 64668)
            {
                sub_FC9C_Think_Token(match);
            }
            else
                throw new Exception();
        }

        // Token fonction
        private void sub_FC9C_Think_Token(Match match)
        {
            Player playerToken;

            if (CalcDistanceToEntity_Lesser16(match.PlayerHavingInputTeam1) <= 16)
            {
                playerToken = match.PlayerHavingInputTeam1;
            }
            else
            {
                if (CalcDistanceToEntity_Lesser16(match.PlayerHavingInputTeam2) <= 16)
                {
                    playerToken = match.PlayerHavingInputTeam2;
                }
                else
                {
                    return;
                }
            }

            // The effect number is the sprite minus 55. For example, sprite 58 gives effect 3,
            // which is Init_IncreaseTeam. Effects 12 to 14 are collected with no effect, and any
            // other value throws.
            int effect = this._spriteIndex - 55;
            if (effect == 0)
            {
                match._token.Init_FreezeTeam(match, this, playerToken);
            }
            else if (effect == 1)
            {
                match._token.Init_ReverseJoystick(match, this, playerToken);
            }
            else if (effect == 2)
            {
                match._token.Init_ReduceTeam(match, this, playerToken);
            }
            else if (effect == 3)
            {
                match._token.Init_IncreaseTeam(match, this, playerToken);
            }
            else if (effect == 4)
            {
                match._token.Init_Manic(match, this, playerToken);
            }
            else if (effect == 5)
            {
                match._token.Init_SlowTeam(match, this, playerToken);
            }
            else if (effect == 6)
            {
                match._token.Init_GrabBall(match, this, playerToken);
            }
            else if (effect == 7)
            {
                match._token.Init_Transport(match, this, playerToken);
            }
            else if (effect == 8)
            {
                match._token.Init_GoalDoor(match, this, playerToken);
            }
            else if (effect == 9)
            {
                match._token.Init_Shield(match, this, playerToken);
            }
            else if (effect == 10)
            {
                match._token.Init_FullEnergy(match, this, playerToken);
            }
            else if (effect == 11)
            {
                match._token.Init_ZapTeam(match, this, playerToken);
            }
            else if (effect >= 12 && effect <= 14)
            {
            }
            else
                throw new Exception();

            // Every collected token is re-rolled with a new position, timer and sprite, and is
            // hidden.
            InitItemToken(match.GameType);
        }


        /// <summary>
        /// Does nothing while no equipment is on the floor or the clock is paused. Otherwise it
        /// counts the timer down and, once it reaches zero, shows the equipment and runs its
        /// handler. A timer rolled as 0 skips the countdown.
        /// </summary>
        public void sub_D2A4_ExecuteOpcodeEquipment(Match match)
        {
            // Exit when no equipment on the floor
            if (match._equipmentOnFloorSpriteIndex == 0) return;

            // Exit when pause
            if (match.Bit7_IsClockPaused) return;

            // Exit when invisible
            if (_timer != 0)
            {
                _timer--;
                if (_timer != 0) return;
            }

            Bit7_IsInvisible = false;

            // Handler
            if (_pThink == 64914)
            {
                sub_FD92_Think_Equipment(match);
            }
            else
                throw new Exception();
        }

        public void sub_FD92_Think_Equipment(Match match)
        {
            Player playerEquipped;
            // As with coins and tokens, team 1's input player wins when both are within 16.
            if (CalcDistanceToEntity_Lesser16(match.PlayerHavingInputTeam1) <= 16)
            {
                playerEquipped = match.PlayerHavingInputTeam1;
            }
            else
            {
                if (CalcDistanceToEntity_Lesser16(match.PlayerHavingInputTeam2) <= 16)
                {
                    playerEquipped = match.PlayerHavingInputTeam2;
                }
                else
                {
                    return;
                }
            }

            sub_FEE4_EquipEquipment(match, playerEquipped);
        }

        // sub_FEE4_playerEquipItem
        private void sub_FEE4_EquipEquipment(Match match, Player player)
        {
            Bit7_IsInvisible = true;
            match._equipmentOnFloorSpriteIndex = 0;

            player._equipmentSpriteIndex = _spriteIndex;

            int equipmentIndex = _spriteIndex - 80;
            // The equipment index 0 to 7 reads a byte table. The byte minus 72 selects an
            // attribute, in the order agr, att, def, spd, thr, pow, sta, int; anything outside 0
            // to 7 throws.
            int attributeIndex = GetAttributeIndexFromEquipment(equipmentIndex) - 72;

            switch (attributeIndex)
            {
                case 0: EquipEquipment_Helper(ref player._attributes._agr, ref player._agrTemp, player); break;
                case 1: EquipEquipment_Helper(ref player._attributes._att, ref player._attTemp, player); break;
                case 2: EquipEquipment_Helper(ref player._attributes._def, ref player._defTemp, player); break;
                case 3: EquipEquipment_Helper(ref player._attributes._spd, ref player._spdTemp, player); break;
                case 4: EquipEquipment_Helper(ref player._attributes._thr, ref player._thrTemp, player); break;
                case 5: EquipEquipment_Helper(ref player._attributes._pow, ref player._powTemp, player); break;
                case 6: EquipEquipment_Helper(ref player._attributes._sta, ref player._staTemp, player); break;
                case 7: EquipEquipment_Helper(ref player._attributes._int, ref player._intTemp, player); break;

                default: throw new Exception();
            }

            match._equipmentNbPickupRemaining--;
        }


        /// <summary>
        /// Sets the attribute to 250 and records backups on the player. If the temporary value is
        /// nonzero, the backups take the attribute and the temporary value and the temporary value
        /// also becomes 250. Otherwise only the attribute is backed up.
        /// </summary>
        static void EquipEquipment_Helper(ref int attribute, ref int attributeTemp, Player player)
        {
            if (attributeTemp != 0)
            {
                player._equipmentBackupAttributeTemp = attribute;
                player._equipmentBackupAttribute = attributeTemp;
                attributeTemp = 250;
            }
            else
            {
                player._equipmentBackupAttribute = attribute;
            }

            attribute = 250;
        }


        /// <summary>
        /// Returns 17 as a too-far value when the player is falling or jumping, or when either axis
        /// differs by more than 16. Otherwise it returns the CalcVector length, which includes
        /// _originXY.Y and so can still exceed 16. Callers treat 16 or less as contact.
        /// </summary>
        int CalcDistanceToEntity_Lesser16(Player player)
        {
            if (player.Bit4_IsFalling) return 17;
            if (player.Bit1_IsJumping) return 17;

            int dx = Math.Abs(_terrainXY.X - player._terrainXY.X);
            if (dx > 16) return 17;

            int dy = Math.Abs(_terrainXY.Y - player._terrainXY.Y);
            if (dy > 16) return 17;

            Point vector;
            return CalcVector(player._terrainXY, out vector);
        }



        /// <summary>
        /// Returns the X gap if it exceeds distance. Otherwise it returns the Y gap, adjusted by
        /// _originXY.Y.
        /// </summary>
        public int CalcBoxDistance(Point xy, int distance)
        {
            int distX = Math.Abs(xy.X - _terrainXY.X);
            if (distX > distance)
                return distX;

            return Math.Abs(xy.Y - _terrainXY.Y - _originXY.Y);
        }

        /// <summary>
        /// A window inset by 16 from the on-screen test: dx from 16 to 304 and dy from 16 to 168,
        /// both inclusive.
        /// </summary>
        public bool IsOnscreen_Margin16(Point scrollXY)
        {
            int dx = _terrainXY.X - scrollXY.X;
            int dy = _terrainXY.Y - scrollXY.Y;
            if (dy >= 16 && dy <= 168)
                if (dx >= 16 && dx <= 304)
                    return true;
            return false;
        }

        // writeEntityDist_ACF0(0+, 48+, 0+);
        public int CalcVector(Point xy, out Point vector)
        {
            // Absolute component gaps, with this entity's Y shifted by _originXY.Y.
            int X = Math.Abs(_terrainXY.X - xy.X);
            int Y = Math.Abs(_terrainXY.Y + _originXY.Y - xy.Y);
            vector = new Point(X, Y);
            return CalcVectorLength(vector);
        }

        /// <summary>
        /// An axis bit is set only when the gap on that axis exceeds half the gap on the other
        /// axis. For example, a gap of (10, 3) gives only right, because 3 is not more than 10 / 2
        /// = 5, while (10, 6) gives right and down.
        /// </summary>
        public DirBits GetDirBitsToTargetBetter(Point target)
        {
            DirBits dirBits = new DirBits();

            int distX = target.X - _terrainXY.X;
            int distY = target.Y - _terrainXY.Y;

            int halfDistX = Math.Abs(distX) / 2;
            int halfDistY = Math.Abs(distY) / 2;

            if (distY > halfDistX)
                dirBits.Bit1_IsDown = true;
            if (distY < -halfDistX)
                dirBits.Bit0_IsUp = true;
            if (distX > halfDistY)
                dirBits.Bit3_IsRight = true;
            if (distX < -halfDistY)
                dirBits.Bit2_IsLeft = true;
            return dirBits;
        }

        public static int GetAttributeIndexFromEquipment(int equipmentIndex)
        {
            // Reads a byte from a fixed table indexed by equipment number. sub_FEE4 subtracts 72
            // from it.
            int address = 12229 + equipmentIndex;
            return Game.AtariDisk.ReadByte(Game.AtariRamToDisk(address));
        }

        public static int GetDirFromDirBits(DirBits dirBits)
        {
            // DirBits.Data indexes a table of signed bytes that map a bit combination to a
            // direction.
            int dataOffset = 1212;
            int address = dataOffset + dirBits.Data;
            return Game.AtariDisk.ReadByteSigned(Game.AtariRamToDisk(address));
        }

        /// <summary>
        /// Estimates length from shifts alone, with a as the larger and b as the smaller component.
        /// Roughly, it gives a + 3b/8 when a &lt; 1.5b, a + b/4 when 1.5b &lt;= a + b/2 &lt; 4b,
        /// and a + b/8 beyond that, all with floor shifts. For example, (3, 4) gives 4 + 1 = 5, and
        /// (8, 8) gives 12 - 1 = 11.
        /// </summary>
        static int CalcVectorLength(Point vectorXY)
        {
            int x = vectorXY.X;
            int y = vectorXY.Y;

            if (x < y) ExtensionMethods.Swap(ref x, ref y);

            int result = x;
            x = y;
            x >>= 1; // signed
            result += x;
            x >>= 1; // signed
            y <<= 1; // signed
            // Compares a + b/2 with 2b, and then with 4b, to choose how much of the smaller
            // component to take back.
            if (result >= y)
            {
                y <<= 1; // signed
                if (result >= y)
                {
                    y = x;
                    y >>= 1; // signed
                    x += y;
                }
                result -= x;
            }
            else
            {
                x >>= 1; // signed
                result -= x;
            }
            return result;
        }

        /// <summary>
        /// Record length in bytes, equal to what the constructor reads.
        /// </summary>
        public static int Size { get { return 40; } }

        /// <summary>
        /// Prints the fields in hex in the record's byte order. Entities that are not Player
        /// instances first print a header with their RAM address.
        /// </summary>
        public void Dump()
        {
            if (!(this is Player))
                Console.WriteLine("Entity: {0:X8}", Game.AtariDiskToRam(_offset));
            Console.Write("{0:X8} ", _pGfx);
            Console.Write("{0:X8}  <- Entity", _pFunctionDraw);
            Console.WriteLine();
            Console.Write("{0:X8} ", _pThink);
            Console.Write("{0:X8} ", _pOpcodes);
            Console.WriteLine();
            Console.Write("{0:X4} ", _width);
            Console.Write("{0:X4} ", _height);
            Console.Write("{0:X4} ", _terrainXY.X);
            Console.Write("{0:X4} ", _terrainXY.Y);
            Console.WriteLine();
            Console.Write("{0:X4} ", _velocityXY.X);
            Console.Write("{0:X4} ", _velocityXY.Y);
            Console.Write("{0:X4} ", _opcodeIndex);
            Console.Write("{0:X2} ", _dir);
            Console.Write("{0:X2} ", _timer);
            Console.WriteLine();
            Console.Write("{0:X4} ", _spriteIndex);
            Console.Write("{0:X2} ", _flags.Data);
            Console.Write("{0:X2} ", _field_23_b);
            Console.Write("{0:X4} ", _originXY.X);
            Console.Write("{0:X4} ", _originXY.Y);
            Console.WriteLine();
        }
    }
}
