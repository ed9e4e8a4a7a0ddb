/*
 * Tracks the two score-multiplier mouths at the sides of the pitch and the LED counts each team
 * gains by sending the ball through them. CheckEnter watches a loose ball whose sprite index is at
 * most 2. Inside a mouth it either captures the ball, choosing a path table by side and direction,
 * or bounces it off the mouth edges. While the ball is captured, UpdateInside moves it along that
 * path on each call and adjusts the LED counts once, at step 22. A zero offset ends the path and
 * releases the ball. The four entities are LED sprites, and team t uses entries t and t + 2.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Speedball2
{
    public class ScoreMultipliers
    {
        public ScoreMultipliers()
        {
            _team1 = 0;
            _team2 = 0;
            _pAnim = 0;
            _animIndex = 0;
            _originXY = Point.Empty;
            // Field initializers run before this body, so the four entities already exist here.
            // Each one gets its own sprite value. Team 0 uses A and C, and team 1 uses B and D.
            _entityA.InitScoreMultiplier(41);
            _entityB.InitScoreMultiplier(39);
            _entityC.InitScoreMultiplier(37);
            _entityD.InitScoreMultiplier(35);
            _entities = new List<Entity>
            {
                _entityA,
                _entityB,
                _entityC,
                _entityD
            };
        }

        public void CheckEnter(Match match)
        {
            Entity entityBall = match.EntityBall;
            // Only a free ball can enter: a held ball, or one already captured, is ignored.
            if(match.EntityHoldingBall != null)
            {
                return;
            }
            if(match.Bit2_IsBallInScoreMultiplier)
            {
                return;
            }
            if(entityBall._spriteIndex > 2)
            {
                return;
            }
            // Only X from 24 to 616 goes on. With the branches below, this leaves a left band of
            // 24..63 and a right band of 577..616.
            if(entityBall._terrainXY.X < 24 || entityBall._terrainXY.X > 616)
            {
                return;
            }
            if(entityBall._terrainXY.X < 64)
            {
                // The left mouth spans Y 576..640 inclusive. The right mouth spans 512..576.
                int mouthY1 = 576;
                int mouthY2 = 640;
                if(entityBall._terrainXY.Y > mouthY2 || entityBall._terrainXY.Y < mouthY1)
                {
                    return;
                }
                // Capture needs the ball at least 24 pixels past the outer limit (X ≥ 48) and
                // moving in direction 0 or 4. Anything else in the mouth only bounces.
                if(entityBall._terrainXY.X >= 48 && (entityBall._dir == 0 || entityBall._dir == 4))
                {
                    if(entityBall._dir != 4)
                    {
                        // Each side and direction has its own path table. The four tables sit 100
                        // bytes apart, from 11388 to 11688.
                        _pAnim = 11388;
                    }
                    else
                    {
                        _pAnim = 11488;
                    }
                    match.Bit2_IsBallInScoreMultiplier = true;
                    // The ball's opcode program is switched and restarted for the capture.
                    // UpdateInside switches it again when the path ends.
                    entityBall._pOpcodes = 21950;
                    entityBall._opcodeIndex = 0;
                    _animIndex = 0;
                    // Path offsets are added to this origin: X 0 for the left mouth and X 640 for
                    // the right, both at the mouth's top Y.
                    _originXY = new Point(0, mouthY1);
                }
                else
                {
                    CheckBounce(match, true, mouthY1, mouthY2);
                }
            }
            else if(entityBall._terrainXY.X > 576)
            {
                int mouthY1 = 512;
                int mouthY2 = 576;
                if(entityBall._terrainXY.Y > mouthY2 || entityBall._terrainXY.Y < mouthY1)
                {
                    return;
                }
                // Mirrors the left test: X must be at most 592, which is 24 pixels inside the 616
                // limit.
                if(entityBall._terrainXY.X <= 592 && (entityBall._dir == 0 || entityBall._dir == 4))
                {
                    if(entityBall._dir != 4)
                    {
                        _pAnim = 11688;
                    }
                    else
                    {
                        _pAnim = 11588;
                    }
                    match.Bit2_IsBallInScoreMultiplier = true;
                    entityBall._pOpcodes = 21950;
                    entityBall._opcodeIndex = 0;
                    _animIndex = 0;
                    _originXY = new Point(640, mouthY1);
                }
                else
                {
                    CheckBounce(match, false, mouthY1, mouthY2);
                }
            }
        }

        /// <summary>
        /// Estimates where the ball was two steps ago by subtracting twice its velocity, then
        /// reflects each axis whose earlier position lay outside the mouth. Example: on the left
        /// side, X 60 with velocity X -3 gives a previous X of 66. That is ≥ 64, so X velocity and
        /// direction are mirrored.
        /// </summary>
        private void CheckBounce(
                                 Match match,
                                 bool left,
                                 int y1,
                                 int y2
                                )
        {
            Entity entityBall = match.EntityBall;
            int previousX = entityBall._terrainXY.X - 2 * entityBall._velocityXY.X;
            int previousY = entityBall._terrainXY.Y - 2 * entityBall._velocityXY.Y;
            if((left && previousX >= 64) || (!left && previousX <= 576))
            {
                entityBall._velocityXY.X = -entityBall._velocityXY.X;
                entityBall._dir = Match.GetMirrorXFromDir(entityBall._dir);
            }
            // Both axes can flip in the same call.
            if(previousY < y1 || previousY > y2)
            {
                entityBall._velocityXY.Y = -entityBall._velocityXY.Y;
                entityBall._dir = Match.GetMirrorYFromDir(entityBall._dir);
            }
        }

        /// <summary>
        /// Called each step. Does nothing unless a ball is captured.
        /// </summary>
        public void UpdateInside(Match match)
        {
            if(!match.Bit2_IsBallInScoreMultiplier)
            {
                return;
            }
            Point offsetXY = GetOffsetXY();
            Entity entityBall = match.EntityBall;
            // A (0,0) offset marks the end of the path. The ball gets its speed from the thrower's
            // thr, its opcode program is switched, and its Y speed is set to 8 with its current
            // sign, where 0 counts as positive.
            if(offsetXY.IsEmpty)
            {
                match.SetBallSpeedFromThr(match.PlayerThrower._attributes._thr);
                match.Bit2_IsBallInScoreMultiplier = false;
                entityBall._pOpcodes = 21896;
                entityBall._opcodeIndex = 0;
                if(entityBall._velocityXY.Y >= 0)
                {
                    entityBall._velocityXY.Y = 8;
                }
                else
                {
                    entityBall._velocityXY.Y = -8;
                }
            }
            else
            {
                _animIndex++;
                // Position is set absolutely from the origin plus the offset, not added to the
                // previous position.
                entityBall._terrainXY.X = _originXY.X + offsetXY.X;
                entityBall._terrainXY.Y = _originXY.Y + offsetXY.Y;
                // The LEDs change once per capture, when the index reaches 22.
                if(_animIndex == 22)
                {
                    UpdateLeds(match);
                }
            }
        }

        /// <summary>
        /// When the thrower's flag is clear, _team1 is lowered if it is nonzero; otherwise _team2
        /// is raised, up to 2. When the flag is set, the roles swap. Example: flag clear, _team1 0,
        /// _team2 1 gives _team2 2 and increasedFromZero false, so entities 1 and 3 step to the
        /// next sprite.
        /// </summary>
        private void UpdateLeds(Match match)
        {
            Player playerThrower = match.PlayerThrower;
            int team;
            bool? decreasedToZero;
            bool? increasedFromZero;

            decreasedToZero = null;
            increasedFromZero = null;
            if(!playerThrower.Bit3_IsTeam1_IsElectrobounced)
            {
                if(_team1 != 0)
                {
                    team = 0;
                    _team1--;
                    if(_team1 == 0)
                    {
                        decreasedToZero = true;
                    }
                    else
                    {
                        decreasedToZero = false;
                    }
                }
                else
                {
                    team = 1;
                    if(_team2 == 2)
                    {
                        // At the cap of 2, neither count nor sprites change.
                        return;
                    }
                    _team2++;
                    if(_team2 == 1)
                    {
                        increasedFromZero = true;
                    }
                    else
                    {
                        increasedFromZero = false;
                    }
                }
            }
            else
            {
                if(_team2 != 0)
                {
                    team = 1;
                    _team2--;
                    if(_team2 == 0)
                    {
                        decreasedToZero = true;
                    }
                    else
                    {
                        decreasedToZero = false;
                    }
                }
                else
                {
                    team = 0;
                    if(_team1 == 2)
                    {
                        return;
                    }
                    _team1++;
                    if(_team1 == 1)
                    {
                        increasedFromZero = true;
                    }
                    else
                    {
                        increasedFromZero = false;
                    }
                }
            }
            // increasedFromZero true means the first LED was lit, so the sprites are shown; false
            // steps to the next sprite. decreasedToZero true means the count reached 0, so they are
            // hidden; false steps back.
            if(increasedFromZero.HasValue)
            {
                if(!increasedFromZero.Value)
                {
                    _entities[team + 0]._spriteIndex++;
                    _entities[team + 2]._spriteIndex++;
                }
                else
                {
                    _entities[team + 0].Bit7_IsInvisible = false;
                    _entities[team + 2].Bit7_IsInvisible = false;
                }
            }
            else if(decreasedToZero.HasValue)
            {
                if(!decreasedToZero.Value)
                {
                    _entities[team + 0]._spriteIndex--;
                    _entities[team + 2]._spriteIndex--;
                }
                else
                {
                    _entities[team + 0].Bit7_IsInvisible = true;
                    _entities[team + 2].Bit7_IsInvisible = true;
                }
            }
            else
            {
                throw new Exception();
            }
        }

        /// <summary>
        /// Each path step is two signed bytes (dx, dy) in machine RAM, so step n is at _pAnim + 2n.
        /// For example, step 3 of table 11388 is read from 11394 and 11395.
        /// </summary>
        private Point GetOffsetXY()
        {
            int address = _pAnim + _animIndex * 2;
            return new Point(
                             Game.AtariDisk.ReadByteSigned(Game.AtariRamToDisk(address + 0)),
                             Game.AtariDisk.ReadByteSigned(Game.AtariRamToDisk(address + 1))
                            );
        }

        /// <summary>
        /// UpdateLeds keeps each count between 0 and 2.
        /// </summary>
        public int _team1;
        public int _team2;
        public int _pAnim;
        public int _animIndex;
        public Point _originXY;
        /// <summary>
        /// The order A, B, C, D matters because UpdateLeds indexes this list by team and team + 2.
        /// </summary>
        public List<Entity> _entities;
        /// <summary>
        /// Each LED sprite is read from the game image at its RAM address, converted to a disk
        /// offset.
        /// </summary>
        public Entity _entityA = new Entity(
                                            Game.AtariDisk,
                                            Game.AtariRamToDisk(19050)
                                           );
        public Entity _entityB = new Entity(
                                            Game.AtariDisk,
                                            Game.AtariRamToDisk(19090)
                                           );
        public Entity _entityC = new Entity(
                                            Game.AtariDisk,
                                            Game.AtariRamToDisk(19130)
                                           );
        public Entity _entityD = new Entity(
                                            Game.AtariDisk,
                                            Game.AtariRamToDisk(19170)
                                           );
    }
}
