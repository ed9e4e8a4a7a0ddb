/*
 * Tests for the scoring rules, run by putting a match from Engine.NewMatch into a set state,
 * calling one engine routine and checking scores and flags. InPlay is the shared setup: it puts a
 * loose, visible ball at a chosen point and velocity, names a thrower and starts the clock. Ride
 * builds on it to push the ball through a whole score multiplier ramp, so one test can run two
 * rides in a row. Private engine members are reached by name through Engine.Call and Engine.Get.
 */
using System.Drawing;
using Xunit;

namespace Speedball2.Tests
{
    /// <summary>
    /// Goals, own goals, the score multipliers, the stars and the bounce domes.
    /// </summary>
    public class ScoringTests
    {
        /// <summary>
        /// A loose ball on the ground, moving with the given velocity, and the clock running.
        /// </summary>
        static Match InPlay(Point ball, Point velocity, Player thrower, Match match)
        {
            // Changes the given match in place and returns that same object, so a caller can use
            // it or ignore it. Clearing EntityHoldingBall makes the ball loose before it is moved.
            match.Bit7_IsClockPaused = false;
            match.EntityHoldingBall = null;
            match.EntityBall.Bit7_IsInvisible = false;
            match.EntityBall._spriteIndex = 0;
            match.EntityBall._terrainXY = ball;
            match.EntityBall._velocityXY = velocity;
            match.PlayerThrower = thrower;
            return match;
        }

        /// <summary>
        /// Runs once with a team 1 thrower and once with a team 2 thrower. The ball at (320, 28)
        /// moves up at 6 per step, into the top mouth.
        /// </summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void AGoalInTheTopMouthIsTenForTeamOneWhoeverThrewIt(bool teamOneThrew)
        {
            Match match = Engine.NewMatch(VersionEnum.Amiga);
            Player thrower = teamOneThrew ? match.PlayersTeam1[6] : match.PlayersTeam2[6];
            InPlay(new Point(320, 28), new Point(0, -6), thrower, match);
            Engine.Call(match, "CheckGoal");
            Assert.Equal(10, match.ScoreTeam1);
            Assert.Equal(0, match.ScoreTeam2);
            // An own goal is put down to team 1's player with input.
            Player scorer = teamOneThrew ? thrower : match.PlayerHavingInputTeam1;
            Assert.Equal(1, scorer._goalsScored);
            // When someone other than the scorer threw the ball, that thrower's goal count must
            // stay at 0.
            Assert.Equal(0, thrower == scorer ? 0 : thrower._goalsScored);
            Assert.True(match.Bit7_IsClockPaused);
            Assert.True(match.EntityBall.Bit7_IsInvisible);
        }

        /// <summary>
        /// The thrower is left as NewMatch set it, so no player has thrown yet.
        /// </summary>
        [Fact]
        public void AMovingBallCanBeCaughtBeforeAnyoneHasThrown()
        {
            Match match = Engine.NewMatch(VersionEnum.Amiga);
            Player catcher = match.PlayersTeam2[5];
            InPlay(catcher._terrainXY, new Point(0, 3), match.PlayerThrower, match);
            // A distance of 0 puts the catcher right on the ball before the routine named sub_D520
            // runs for it.
            catcher._distanceToBall = 0;
            Engine.Call(catcher, "sub_D520", match);
            Assert.Same(catcher, match.EntityHoldingBall);
        }

        /// <summary>
        /// Worked numbers: 10 with no light adds 10, 10 with one light adds 15, giving 25 for team
        /// 1, and 10 with two lights adds 20 for team 2.
        /// </summary>
        [Fact]
        public void OneLitMultiplierAddsHalfAgainAndTwoAddTheWholeValue()
        {
            Match match = Engine.NewMatch(VersionEnum.Amiga);
            match.IncScoreWithBonusPoints(true, 10);
            match.ScoreMultipliers._team1 = 1;
            match.IncScoreWithBonusPoints(true, 10);
            match.ScoreMultipliers._team2 = 2;
            match.IncScoreWithBonusPoints(false, 10);
            Assert.Equal(10 + 15, match.ScoreTeam1);
            Assert.Equal(20, match.ScoreTeam2);
        }

        /// <summary>
        /// Starts the ball at (56, 600), moving up at 8 with direction 0, so CheckEnter finds it
        /// entering the ramp.
        /// </summary>
        static void Ride(Match match, Player thrower)
        {
            InPlay(new Point(56, 600), new Point(0, -8), thrower, match);
            match.EntityBall._dir = 0;
            match.ScoreMultipliers.CheckEnter(match);
            Assert.True(match.Bit2_IsBallInScoreMultiplier);
            // The 40-step cap makes a ride that never ends fail the assert below instead of
            // looping forever.
            for (int i = 0; i < 40 && match.Bit2_IsBallInScoreMultiplier; i++)
                match.ScoreMultipliers.UpdateInside(match);
            Assert.False(match.Bit2_IsBallInScoreMultiplier);
            // The ball leaves the ramp at speed 8, the way it came in.
            Assert.Equal(-8, match.EntityBall._velocityXY.Y);
        }

        /// <summary>
        /// Team 1's ride lights its first light. Team 2's ride then takes that light away instead
        /// of lighting its own, so both counts end at 0 and the light is hidden again.
        /// </summary>
        [Fact]
        public void ARampRideLightsTheThrowersMultiplierUnlessTheOpponentHasOneToLose()
        {
            Match match = Engine.NewMatch(VersionEnum.Amiga);
            Entity ledTeam1 = match.ScoreMultipliers._entities[0];
            Ride(match, match.PlayersTeam1[3]);
            Assert.Equal(1, match.ScoreMultipliers._team1);
            Assert.False(ledTeam1.Bit7_IsInvisible);
            Ride(match, match.PlayersTeam2[3]);
            Assert.Equal(0, match.ScoreMultipliers._team1);
            Assert.Equal(0, match.ScoreMultipliers._team2);
            Assert.True(ledTeam1.Bit7_IsInvisible);
        }

        [Fact]
        public void StarsLightForTheirTeamGoOutWhenTheOpponentHitsThemAndAFullRowPaysTen()
        {
            Match match = Engine.NewMatch(VersionEnum.Amiga);
            Stars stars = Engine.Get<Stars>(match, "_stars");
            // Team 1's stars are on the left wall, Y 384..543.
            InPlay(new Point(32, 400), Point.Empty, match.PlayersTeam1[3], match);
            // Two hits for team 1 are expected to score 2.
            stars.CheckHit(match);
            stars.CheckHit(match);
            Assert.Equal(2, match.ScoreTeam1);
            // After a hit by a team 2 thrower, team 1's score and its star bits are both expected
            // back at 0.
            match.PlayerThrower = match.PlayersTeam2[3];
            stars.CheckHit(match);
            Assert.Equal(0, match.ScoreTeam1);
            Assert.Equal(0, Engine.Get<int>(stars, "_bitsTeam1"));
            match.PlayerThrower = match.PlayersTeam1[3];
            // Y values 384, 416, 448, 480 and 512 hit all five stars of the row, each one inside
            // 384..543.
            for (int star = 0; star < 5; star++)
            {
                match.EntityBall._terrainXY = new Point(32, 384 + 32 * star);
                stars.CheckHit(match);
            }
            // After the full-row check the score should be 20, ten of it the row's payment, and
            // the row's bits are cleared.
            stars.CheckFullRowActivated(match);
            Assert.Equal(10 + 10, match.ScoreTeam1);
            Assert.Equal(0, Engine.Get<int>(stars, "_bitsTeam1"));
        }

        [Fact]
        public void ABounceDomeSendsTheBallAwayAndScoresTwoForTheThrower()
        {
            Match match = Engine.NewMatch(VersionEnum.Amiga);
            BounceDomes domes = Engine.Get<BounceDomes>(match, "_bounceDomes");
            Point dome = domes.EntityTop._terrainXY;
            // The ball starts 10 pixels right of the top dome and moves left at 3, so it hits the
            // dome head-on.
            InPlay(new Point(dome.X + 10, dome.Y), new Point(-3, 0), match.PlayersTeam2[3], match);
            domes.CheckHit(match);
            Assert.Equal(2, match.ScoreTeam2);
            // The bounce should set direction 2 and turn the horizontal speed positive, sending
            // the ball back the way it came.
            Assert.Equal(2, match.EntityBall._dir);
            Assert.True(match.EntityBall._velocityXY.X > 0);
        }

        [Fact]
        public void EachSidesStatusLedFollowsThePositionOfItsOwnPlayerWithInput()
        {
            Match match = Engine.NewMatch(VersionEnum.Amiga);
            // Team 1 with its keeper (position 0), team 2 with a midfielder (position 2).
            match.PlayerHavingInputTeam1 = match.PlayersTeam1[0];
            match.PlayerHavingInputTeam2 = match.PlayersTeam2[4];
            // Checks that the chosen team 2 player really has position 2 before the LED sprite is
            // checked.
            Assert.Equal(2, match.PlayersTeam2[4]._attributes._pos);
            Engine.Call(match, "DrawStatusLeds");
            Assert.Equal(0x2F, match.EntityStatusLed._spriteIndex);
        }
    }
}
