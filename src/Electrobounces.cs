/*
 * Handles the two wall bouncers that redirect the ball when it comes within reach. On each call,
 * CheckHit first runs down a light timer shared by both entities and hides both when it expires.
 * It then tests each side through CheckHitOne, unless the ball holder's think value is not 0xF078
 * or the ball's sprite index is above 2. A hit shows the entity for two calls and rewrites the
 * ball's position, direction, velocity and speed.
 */
using System;

namespace Speedball2
{
    /// <summary>
    /// Electrobounces: 2 entities, one on the left wall and one on the right wall.
    /// </summary>
    public class Electrobounces
    {
        /// <summary>
        /// Calls left before both entities are hidden again; 0 means no countdown is running.
        /// </summary>
        private int _lightTimer;
        private Entity _entityLeft = new Entity(Game.AtariDisk, Game.AtariRamToDisk(0x4B5E));
        private Entity _entityRight = new Entity(Game.AtariDisk, Game.AtariRamToDisk(0x4B88));

        public Electrobounces()
        {
            _lightTimer = 0;

            if (SpriteManager.Version == VersionEnum.Atari)
            {
                _entityLeft._pGfx = 0x537EA;
                _entityLeft._spriteIndex = SpriteManager.WallLeftIndex + 9;
                _entityRight._pGfx = 0x537EA;
                _entityRight._spriteIndex = SpriteManager.WallRightIndex + 9;
            }
            else if (SpriteManager.Version == VersionEnum.Amiga)
            {
                _entityLeft._pGfx = 0x1C0EA;
                _entityLeft._spriteIndex = 135;
                _entityRight._pGfx = 0x1C0EA;
                _entityRight._spriteIndex = 136;
            }
            else throw new Exception();

            _entityLeft.Bit7_IsInvisible = true;
            _entityLeft._width = 32;
            _entityLeft._height = 32;
            // (-32) >> 3 is an arithmetic shift giving -4, and (+32) >> 3 gives 4, so the two
            // origins mirror each other.
            _entityLeft._originXY.X = (-32) >> 3;

            _entityRight.Bit7_IsInvisible = true;
            _entityRight._width = 32;
            _entityRight._height = 32;
            _entityRight._originXY.X = (+32) >> 3;
        }

        public void CheckHit(Match match)
        {
            if (_lightTimer != 0)
            {
                _lightTimer--;

                // Activate sets the timer to 2, so a lit entity is hidden on the second call after
                // the hit. Because the timer is shared, a hit on either side restarts it, and when
                // it expires both entities are hidden.
                if (_lightTimer == 0)
                {
                    this.Deactivate(_entityLeft);
                    this.Deactivate(_entityRight);
                }
            }

            if (match.EntityHoldingBall != null)
                if (match.EntityHoldingBall._pThink != 0xF078) return;

            if (match.EntityBall._spriteIndex > 2) return;

            this.CheckHitOne(match, _entityLeft);
            this.CheckHitOne(match, _entityRight);
        }

        private void CheckHitOne(Match match, Entity electrobounce)
        {
            Entity ball = match.EntityBall;
            // Only a ball within box distance 15 of the entity goes on to be tested.
            if (electrobounce.CalcBoxDistance(ball._terrainXY, 15) > 15) return;

            this.Activate(electrobounce);

            DirBits dirBits = electrobounce.GetDirBitsToTargetBetter(ball._terrainXY);

            // The entity is already lit at this point, so a touch with no direction still flashes
            // it but leaves the ball unchanged.
            if (dirBits.HasNoDirection) return;

            // The ball is snapped to X 32 or X 608 depending on which side of X 320 it lies; X 320
            // itself counts as the left side.
            if (ball._terrainXY.X <= 320)
                ball._terrainXY.X = 32;
            else
                ball._terrainXY.X = 608;

            ball.Bit3_IsTeam1_IsElectrobounced = true;
            ball._dir = Entity.GetDirFromDirBits(dirBits);
            ball._velocityXY = Match.GetVelocityXYFromDir(ball._dir, 8);
            ball._opcodeIndex = 0;
            // The ball's speed comes from the current thrower's thr attribute, not from the
            // bouncer.
            match.SetBallSpeedFromThr(match.PlayerThrower._attributes._thr);
        }

        private void Activate(Entity entity)
        {
            entity.Bit7_IsInvisible = false;
            _lightTimer = 2;
        }

        private void Deactivate(Entity entity)
        {
            entity.Bit7_IsInvisible = true;
        }

        public Entity EntityRight
        {
            get { return _entityRight; }
        }

        public Entity EntityLeft
        {
            get { return _entityLeft; }
        }
    }
}
