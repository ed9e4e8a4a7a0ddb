/*
 * Two entities, read from the disk image at fixed RAM addresses, act as domes that deflect a loose
 * ball. CheckHit returns early if someone holds the ball or the ball's sprite index is above 2,
 * and otherwise tests each dome in turn. On a hit, the ball turns away from the dome at velocity 8
 * and gets its speed from the thrower's throw stat, and the thrower's team earns 2 bonus points.
 */
using System.Drawing;

namespace Speedball2
{
    public class BounceDomes
    {
        /// <summary>
        /// Field initializers run at construction, so every new BounceDomes reads both entities
        /// from Game.AtariDisk.
        /// </summary>
        Entity _entityTop = new Entity(Game.AtariDisk, Game.AtariRamToDisk(0x4B0A));
        Entity _entityBottom = new Entity(Game.AtariDisk, Game.AtariRamToDisk(0x4B34));

        public BounceDomes()
        {
        }

        public void CheckHit(Match match)
        {
            if (match.EntityHoldingBall != null)
                return; // not possible to hit

            if (match.EntityBall._spriteIndex > 2)
                return; // not possible to hit

            CheckHitOne(match, _entityTop);
            CheckHitOne(match, _entityBottom);
        }

        void CheckHitOne(Match match, Entity bounceDome)
        {
            Entity ball = match.EntityBall;

            // The per-axis tests reject most cases before the CalcVector distance check.
            int yDist = System.Math.Abs(ball._terrainXY.Y - bounceDome._terrainXY.Y);
            if (yDist > 16) // bounce dome sprite width/height is 16
                return;

            int xDist = System.Math.Abs(ball._terrainXY.X - bounceDome._terrainXY.X);
            if (xDist > 16) // bounce dome sprite width/height is 16
                return;

            Point vector;
            if (bounceDome.CalcVector(ball._terrainXY, out vector) > 16)
                return;

            // The dome's opcode sequence restarts on each hit, even when the direction test below
            // ends the method.
            bounceDome._opcodeIndex = 0;
            DirBits dirBits = bounceDome.GetDirBitsToTargetBetter(ball._terrainXY);
            // With no direction from dome to ball, the ball keeps its direction, velocity and
            // score state.
            if (dirBits.HasNoDirection)
                return;

            ball._dir = Entity.GetDirFromDirBits(dirBits);
            ball._velocityXY = Match.GetVelocityXYFromDir(ball._dir, 8);
            ball._opcodeIndex = 0;

            match.SetBallSpeedFromThr(match.PlayerThrower._attributes._thr);

            // The thrower's team flag picks which side gets the 2 points, and the scores are
            // redrawn straight after.
            match.IncScoreWithBonusPoints(match.PlayerThrower.Bit3_IsTeam1_IsElectrobounced, 2);
            match.DrawStatusScores();
        }

        public Entity EntityTop => _entityTop;

        public Entity EntityBottom => _entityBottom;
    }
}
