/*
 * Keeps the two rows of five wall stars that the ball can light. Each team has a 5-bit mask of lit
 * stars and an array of sprite values. The sign of a value gives the wall the row sits on, and the
 * magnitude above 6 gives the lit state. CheckHit maps a ball at a wall band to a star. Depending
 * on the thrower's flag, it lights a star for one team or removes the other team's lit star at a
 * 2-point cost. CheckFullRowActivated turns a full row into a bonus and clears it. Draw paints lit
 * stars for the Atari or Amiga sprite set, and SwitchSide clears both rows and moves them to the
 * opposite walls.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Speedball2
{
    public class Stars
    {
        public Stars()
        {
            _bitsTeam1 = 0;
            _bitsTeam2 = 0;
            // A magnitude of 6 means unlit. A non-negative sign puts the row on the left wall and
            // a negative one on the right, so team 1 starts on the left.
            _spritesIndexTeam1 = new int[] { 6, 6, 6, 6, 6 };
            _spritesIndexTeam2 = new int[] { -6, -6, -6, -6, -6 };
        }

        public void CheckHit(Match match)
        {
            // A held ball counts only when its holder's _pThink is 61560. A loose ball always
            // counts.
            if(match.EntityHoldingBall != null)
            {
                if(match.EntityHoldingBall._pThink != 61560)
                {
                    return;
                }
            }
            Entity ball = match.EntityBall;
            bool isTeam1;
            int starIndex;
            // Left band: X ≤ 32 and Y 384..543, which is five 32-pixel stars. For example, Y 450
            // gives star (450 - 384) / 32 = 2.
            if(ball._terrainXY.X <= 32)
            {
                if(ball._terrainXY.Y < 384 || ball._terrainXY.Y >= 544)
                {
                    return;
                }
                starIndex = (ball._terrainXY.Y - 384) / 32;
                // The row on this wall is team 1's when team 1's values are non-negative, that is,
                // on the left.
                isTeam1 = _spritesIndexTeam1[0] >= 0;
            }
            else if(ball._terrainXY.X >= 608)
            {
                if(ball._terrainXY.Y < 608 || ball._terrainXY.Y >= 768)
                {
                    return;
                }
                // Right band: X ≥ 608 and Y 608..767, split the same way.
                starIndex = (ball._terrainXY.Y - 608) / 32;
                isTeam1 = _spritesIndexTeam1[0] < 0;
            }
            else
            {
                return;
            }
            // With the flag set, team 1 lights stars in its own row and removes team 2's lit
            // stars. With the flag clear, the roles swap.
            if(match.PlayerThrower.Bit3_IsTeam1_IsElectrobounced)
            {
                if(isTeam1)
                {
                    ActivateTeam1(match, starIndex);
                }
                else
                {
                    // The score changes only when a lit star is actually removed.
                    if(TestBit(_bitsTeam2, starIndex))
                    {
                        InactivateTeam2(starIndex);
                        match.ScoreTeam2 -= 2;
                        match.DrawStatusScores();
                    }
                }
            }
            else
            {
                if(!isTeam1)
                {
                    ActivateTeam2(match, starIndex);
                }
                else
                {
                    if(TestBit(_bitsTeam1, starIndex))
                    {
                        InactivateTeam1(starIndex);
                        match.ScoreTeam1 -= 2;
                        match.DrawStatusScores();
                    }
                }
            }
        }

        /// <summary>
        /// 0x1F means all five bits are set. The row is cleared before the 10 bonus points are
        /// added, and both teams are checked in the same call.
        /// </summary>
        public void CheckFullRowActivated(Match match)
        {
            if(_bitsTeam1 == 0x1F)
            {
                for(int starIndex = 0; starIndex < 5; starIndex++)
                {
                    InactivateTeam1(starIndex);
                }
                match.IncScoreWithBonusPoints(true, 10);
                match.DrawStatusScores();
            }
            if(_bitsTeam2 == 0x1F)
            {
                for(int starIndex = 0; starIndex < 5; starIndex++)
                {
                    InactivateTeam2(starIndex);
                }
                match.IncScoreWithBonusPoints(false, 10);
                match.DrawStatusScores();
            }
        }

        /// <summary>
        /// A lit star gives nothing. Otherwise the bit is set, the magnitude grows by 1 with the
        /// wall sign kept, and 2 points are added. For example, -6 becomes -7 on the right wall.
        /// </summary>
        private void ActivateTeam1(
                                   Match match,
                                   int starIndex
                                  )
        {
            if(TestBit(_bitsTeam1, starIndex))
            {
                return;
            }
            SetBit(ref _bitsTeam1, starIndex);
            if(_spritesIndexTeam1[starIndex] >= 0)
            {
                _spritesIndexTeam1[starIndex]++;
            }
            else
            {
                _spritesIndexTeam1[starIndex]--;
            }
            match.IncScoreWithBonusPoints(true, 2);
            match.DrawStatusScores();
        }

        /// <summary>
        /// Works like ActivateTeam1, but the magnitude grows by 2, so Draw uses the other sprite of
        /// each pair: |±8| - 7 = 1.
        /// </summary>
        private void ActivateTeam2(
                                   Match match,
                                   int starIndex
                                  )
        {
            if(TestBit(_bitsTeam2, starIndex))
            {
                return;
            }
            SetBit(ref _bitsTeam2, starIndex);
            if(_spritesIndexTeam2[starIndex] >= 0)
            {
                _spritesIndexTeam2[starIndex] += 2;
            }
            else
            {
                _spritesIndexTeam2[starIndex] -= 2;
            }
            match.IncScoreWithBonusPoints(false, 2);
            match.DrawStatusScores();
        }

        /// <summary>
        /// Undoes ActivateTeam1 without touching the score. An unlit star is left alone, so the
        /// magnitude never drops below 6.
        /// </summary>
        private void InactivateTeam1(int starIndex)
        {
            if(!TestBit(_bitsTeam1, starIndex))
            {
                return;
            }
            UnsetBit(ref _bitsTeam1, starIndex);
            if(_spritesIndexTeam1[starIndex] >= 0)
            {
                _spritesIndexTeam1[starIndex]--;
            }
            else
            {
                _spritesIndexTeam1[starIndex]++;
            }
        }

        /// <summary>
        /// Undoes ActivateTeam2 by 2 steps, with the same guard against unlit stars.
        /// </summary>
        private void InactivateTeam2(int starIndex)
        {
            if(!TestBit(_bitsTeam2, starIndex))
            {
                return;
            }
            UnsetBit(ref _bitsTeam2, starIndex);
            if(_spritesIndexTeam2[starIndex] >= 0)
            {
                _spritesIndexTeam2[starIndex] -= 2;
            }
            else
            {
                _spritesIndexTeam2[starIndex] += 2;
            }
        }

        /// <summary>
        /// The wall for each array is chosen by the sign of its first value, not by team.
        /// </summary>
        public void Draw(Match match)
        {
            List<Bitmap> bitmaps = SpriteManager.GetBank(BankEnum.PitchDat);
            int[] spritesIndexLeftWall;
            if(_spritesIndexTeam1[0] >= 0)
            {
                spritesIndexLeftWall = _spritesIndexTeam1;
            }
            else
            {
                spritesIndexLeftWall = _spritesIndexTeam2;
            }
            int[] spritesIndexRightWall;
            if(_spritesIndexTeam1[0] < 0)
            {
                spritesIndexRightWall = _spritesIndexTeam1;
            }
            else
            {
                spritesIndexRightWall = _spritesIndexTeam2;
            }
            if(SpriteManager.Version == VersionEnum.Atari)
            {
                for(int i = 0; i < 5; i++)
                {
                    // |v| - 7 is -1 for an unlit star, which is skipped, 0 for a team 1 star and 1
                    // for a team 2 star.
                    int index = Math.Abs(spritesIndexLeftWall[i]) - 6 - 1;
                    if(index < 0)
                    {
                        continue;
                    }
                    Bitmap bitmap = bitmaps[SpriteManager.WallLeftIndex + 6 + index];
                    // Left-wall stars go in tile column 0, rows 12..16. Right-wall stars go in
                    // column 19, rows 19..23.
                    match.DrawTile(bitmap, 0, 12 + i);
                }
                for(int i = 0; i < 5; i++)
                {
                    int index = Math.Abs(spritesIndexRightWall[i]) - 6 - 1;
                    if(index < 0)
                    {
                        continue;
                    }
                    Bitmap bitmap = bitmaps[SpriteManager.WallRightIndex + 6 + index];
                    match.DrawTile(bitmap, 19, 19 + i);
                }
            }
            else if(SpriteManager.Version == VersionEnum.Amiga)
            {
                for(int i = 0; i < 5; i++)
                {
                    int index = Math.Abs(spritesIndexLeftWall[i]) - 6 - 1;
                    if(index < 0)
                    {
                        continue;
                    }
                    // Amiga tile coordinates are doubled, so each star is a 2×2 block of tiles.
                    // These use columns 0-1 on the left and 38-39 on the right, with separate bank
                    // ranges for each wall and half.
                    match.DrawTileAmiga(bitmaps[358 + index * 2 + 0], 0, (12 + i) * 2 + 0);
                    match.DrawTileAmiga(bitmaps[358 + index * 2 + 1], 1, (12 + i) * 2 + 0);
                    match.DrawTileAmiga(bitmaps[366 + index * 2 + 0], 0, (12 + i) * 2 + 1);
                    match.DrawTileAmiga(bitmaps[366 + index * 2 + 1], 1, (12 + i) * 2 + 1);
                }
                for(int i = 0; i < 5; i++)
                {
                    int index = Math.Abs(spritesIndexRightWall[i]) - 6 - 1;
                    if(index < 0)
                    {
                        continue;
                    }
                    match.DrawTileAmiga(bitmaps[362 + index * 2 + 0], 38, (19 + i) * 2 + 0);
                    match.DrawTileAmiga(bitmaps[362 + index * 2 + 1], 39, (19 + i) * 2 + 0);
                    match.DrawTileAmiga(bitmaps[370 + index * 2 + 0], 38, (19 + i) * 2 + 1);
                    match.DrawTileAmiga(bitmaps[370 + index * 2 + 1], 39, (19 + i) * 2 + 1);
                }
            }
            else
            {
                throw new Exception();
            }
        }

        /// <summary>
        /// Every lit star is cleared first so both arrays return to magnitude 6. Swapping the
        /// arrays then moves each team to the other wall with the opposite sign.
        /// </summary>
        public void SwitchSide()
        {
            for(int i = 0; i < 5; i++)
            {
                InactivateTeam1(i);
            }
            for(int i = 0; i < 5; i++)
            {
                InactivateTeam2(i);
            }
            ExtensionMethods.Swap(ref _spritesIndexTeam1, ref _spritesIndexTeam2);
        }

        private bool TestBit(int bits, int bitIndex)
        {
            return ((bits >> bitIndex) & 1) == 1;
        }

        private void SetBit(ref int bits, int bitIndex)
        {
            bits = bits | (1 << bitIndex);
        }

        private void UnsetBit(ref int bits, int bitIndex)
        {
            // The & 0x1F keeps the mask within the five star bits.
            bits = bits & ~(1 << bitIndex) & 0x1F;
        }

        /// <summary>
        /// Handles the ball touching a bounce dome: a 16-pixel box test, then the value CalcVector
        /// returns must be at most 16. The dome's opcode program restarts, and the ball gets the
        /// direction from dome to ball at velocity 8 and a speed from the thrower. Then 2 bonus
        /// points go to the side chosen by the thrower's flag.
        /// </summary>
        private void CheckHitOne(
                                 Match match,
                                 Entity bounceDome
                                )
        {
            Entity ball = match.EntityBall;
            int distY = Math.Abs(ball._terrainXY.Y - bounceDome._terrainXY.Y);
            if(distY > 16)
            {
                return;
            }
            int distX = Math.Abs(ball._terrainXY.X - bounceDome._terrainXY.X);
            if(distX > 16)
            {
                return;
            }
            Point vector;
            if(bounceDome.CalcVector(ball._terrainXY, out vector) > 16)
            {
                return;
            }
            bounceDome._opcodeIndex = 0;
            DirBits dirBits = bounceDome.GetDirBitsToTargetBetter(ball._terrainXY);
            // With no direction, the ball is unchanged, but the dome has already restarted its
            // program.
            if(dirBits.HasNoDirection)
            {
                return;
            }
            ball._dir = Entity.GetDirFromDirBits(dirBits);
            ball._velocityXY = Match.GetVelocityXYFromDir(ball._dir, 8);
            ball._opcodeIndex = 0;
            match.SetBallSpeedFromThr(match.PlayerThrower._attributes._thr);
            match.IncScoreWithBonusPoints(match.PlayerThrower.Bit3_IsTeam1_IsElectrobounced, 2);
            match.DrawStatusScores();
        }

        /// <summary>
        /// Bit i set means star i of that team's row is lit. Only bits 0..4 are used.
        /// </summary>
        private int _bitsTeam1;
        private int _bitsTeam2;
        private int[] _spritesIndexTeam1;
        private int[] _spritesIndexTeam2;
    }
}
