/*
 * Checks single match rules by setting fields by hand, calling one routine or running frames, then
 * reading the state back. Most tests start a match through Engine.NewMatch and build a situation:
 * a leg about to end, an item under a player, an injury, or a loose ball near a goal. They then
 * call the routine that handles it, private ones through Engine's reflection. Stats are compared
 * as eight-value arrays in a fixed order.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Xunit;

namespace Speedball2.Tests
{
    /// <summary>
    /// The side switch, coins, tokens, equipment, injuries, team records, the keeper's aim and the
    /// end of a jump.
    /// </summary>
    public class MatchRuleTests
    {
        /// <summary>
        /// Turns a value into the three characters the half-time text holds for it. The value is
        /// zero-padded to three digits, and each digit is stored as 0x5B plus the digit, so 12
        /// gives 0x5B, 0x5C, 0x5D.
        /// </summary>
        static string Digits(int value)
        {
            return new string(value.ToString("000").Select(c => (char)(0x5B + c - '0')).ToArray());
        }

        /// <summary>
        /// Reads count bytes from index as characters, one character per byte.
        /// </summary>
        static string Chars(byte[] bytes, int index, int count)
        {
            return new string(bytes.Skip(index).Take(count).Select(b => (char)b).ToArray());
        }

        [Fact]
        public void TheEndOfALegSwitchesSidesAndShowsBothScoresAtHalfTime()
        {
            Match match = Engine.NewMatch(VersionEnum.Atari);
            Engine.RunUntilPlay(match);
            match.ScoreTeam1 = 12;
            match.ScoreTeam2 = 7;
            // Team 2's launch spot is saved before the side switch hands it over.
            Point launch2 = match.PlayersTeam2[3]._launchXY;
            // One unit is left in the leg and in the current second, so the next frame ends the
            // first leg.
            Engine.Set(match, "_legRemainingTime", 1);
            Engine.Set(match, "_remainingTimeInTheSecond", 1);
            match.Iterate();
            Assert.Equal(1, match.Leg);
            Assert.True(match.Bit7_IsClockPaused);
            // After the switch, team 1 starts facing 4 and team 2 facing 0, and team 1 takes the
            // launch spot team 2 had.
            Assert.Equal(4, match.PlayersTeam1[3]._attributes._initialDir);
            Assert.Equal(0, match.PlayersTeam2[3]._attributes._initialDir);
            Assert.Equal(launch2, match.PlayersTeam1[3]._launchXY);
            byte[] halfTime = TextPanel.GetText(TextEnum.HalfTime).Bytes;
            // The half-time text holds team 1's score at offsets 14-16 and team 2's at 21-23.
            Assert.Equal(Digits(match.ScoreTeam1), Chars(halfTime, 14, 3));
            Assert.Equal(Digits(match.ScoreTeam2), Chars(halfTime, 21, 3));
            // The ends have swapped: the top mouth now counts for team 2.
            match.Bit7_IsClockPaused = false;
            match.EntityHoldingBall = null;
            match.EntityBall.Bit7_IsInvisible = false;
            // A free, visible ball at (320, 28) moving up by 6, with a team 2 thrower, is what
            // CheckGoal must score at the top end. The goal is worth 10.
            match.EntityBall._spriteIndex = 0;
            match.EntityBall._terrainXY = new Point(320, 28);
            match.EntityBall._velocityXY = new Point(0, -6);
            match.PlayerThrower = match.PlayersTeam2[6];
            int score2 = match.ScoreTeam2;
            Engine.Call(match, "CheckGoal");
            Assert.Equal(score2 + 10, match.ScoreTeam2);
        }

        [Fact]
        public void InATwoPlayerMatchCoinsComeBackWhileTeamTwoIsUnderItsOwnCap()
        {
            // The knockout only supplies the teams, persons and attributes. The two-player match
            // is built from them with its own credit caps.
            Match knockout = Engine.NewMatch(VersionEnum.Amiga);
            MatchParam param = new MatchParam
            {
                gameType = GameTypeEnum.TwoPlayers,
                playersTeam1 = knockout.PlayersTeam1,
                playersTeam2 = knockout.PlayersTeam2,
                attributesTeam1 = knockout._personAttributesTeam1,
                attributesTeam2 = knockout._personAttributesTeam2,
                attributesTemp = knockout._personAttributesTemp,
                attributesMarket = knockout._personAttributesMarket,
                personsTeam1 = knockout._personsTeam1,
                personsTeam2 = knockout._personsTeam2,
                personTemp = knockout._personTemp,
                team1 = knockout._team1,
                team2 = knockout._team2,
                legDuration = 90,
                maxCreditsEarnableTeam1 = 1100,
                maxCreditsEarnableTeam2 = 2000,
            };
            Match match = new Match(param);
            match.Bit7_IsClockPaused = false;
            // Team 1 has earned exactly its cap of 1100, while team 2 at 1500 is still under its
            // 2000. A hidden coin with its timer at 1 must show again after one run of its opcode.
            match._creditsEarnedTeam1 = 1100;
            match._creditsEarnedTeam2 = 1500;
            Entity coin = match.EntityItemCoins1;
            coin.Bit7_IsInvisible = true;
            coin._timer = 1;
            coin.sub_D214_ExecuteOpcodeCoins(match);
            Assert.False(coin.Bit7_IsInvisible);
        }

        /// <summary>
        /// The eight stats in a fixed order, where index 3 is the speed.
        /// </summary>
        static int[] Stats(Player player)
        {
            Attributes a = player._attributes;
            return new[] { a._agr, a._att, a._def, a._spd, a._thr, a._pow, a._sta, a._int };
        }

        /// <summary>
        /// Picked up by team 1's player with input: the stats the token sets on each team (0 for
        /// none) and whether it sets the speed only, then undone when its seconds run out.
        /// </summary>
        [Theory]
        [InlineData(57, 0, 100, false)]
        [InlineData(58, 250, 0, false)]
        [InlineData(59, 250, 250, false)]
        [InlineData(60, 0, 100, true)]
        public void ATimedTokenChangesTheStatsUntilItsSecondsRunOut(int sprite, int team1, int team2, bool speedOnly)
        {
            Match match = Engine.NewMatch(VersionEnum.Atari);
            match.Bit7_IsClockPaused = false;
            Player holder = match.PlayerHavingInputTeam1;
            // Every player's stats are saved first, so both the change and the undo can be checked
            // against them.
            Dictionary<Player, int[]> before = match.PlayersTeam1.Concat(match.PlayersTeam2).ToDictionary(p => p, Stats);
            Entity token = match.EntityItemToken1;
            token._spriteIndex = sprite;
            // The token lies on the input player with its timer at 0, so one run of its opcode
            // picks it up.
            token._timer = 0;
            token._terrainXY = holder._terrainXY;
            token.sub_D272_ExecuteOpcodeToken(match);
            Assert.Equal(sprite, match._token._heldSpriteIndex);
            Assert.True(token.Bit7_IsInvisible);
            foreach (Player player in match.PlayersTeam1.Concat(match.PlayersTeam2))
            {
                int value = player.Bit3_IsTeam1_IsElectrobounced ? team1 : team2;
                // value is the team 1 or team 2 figure, chosen by the player's team flag. A 0
                // keeps every stat. Otherwise all eight become value, or only the speed when
                // speedOnly is set. For sprite 60, team 2 players get speed 100 and keep the rest.
                int[] expected = before[player].Select((stat, i) => value == 0 || (speedOnly && i != 3) ? stat : value).ToArray();
                Assert.Equal(expected, Stats(player));
            }
            // One second is left, and one unit in it, so a single HandleTime call ends the token
            // and puts every stat back.
            match._token._remainingSeconds = 1;
            Engine.Set(match, "_remainingTimeInTheSecond", 1);
            Engine.Call(match, "HandleTime");
            Assert.Equal(0, match._token._heldSpriteIndex);
            foreach (Player player in match.PlayersTeam1.Concat(match.PlayersTeam2))
                Assert.Equal(before[player], Stats(player));
        }

        [Fact]
        public void EquipmentRaisesOneStatTo250UntilAHitDropsItOnTheGrid()
        {
            Match match = Engine.NewMatch(VersionEnum.Atari);
            match.Bit7_IsClockPaused = false;
            Player player = match.PlayerHavingInputTeam1;
            int speed = player._attributes._spd;
            Entity equipment = match.EntityItemEquipment;
            // Sprite 83 is equipment 3, the speed.
            equipment._spriteIndex = 83;
            equipment._timer = 0;
            equipment._terrainXY = player._terrainXY;
            // Before the pickup, the floor index names the equipment lying there.
            match._equipmentOnFloorSpriteIndex = 83;
            int pickups = match._equipmentNbPickupRemaining;
            equipment.sub_D2A4_ExecuteOpcodeEquipment(match);
            Assert.Equal(250, player._attributes._spd);
            Assert.Equal(83, player._equipmentSpriteIndex);
            Assert.Equal(0, match._equipmentOnFloorSpriteIndex);
            Assert.Equal(pickups - 1, match._equipmentNbPickupRemaining);
            Assert.True(equipment.Bit7_IsInvisible);
            // The player is moved to (200, 300), then tackled by team 2's player 5. The speed goes
            // back to its old value, and the item returns to the floor at (208, 304), 8 right and
            // 4 below that point.
            player._terrainXY = new Point(200, 300);
            player.sub_EEFC_HitByTackle(match, match.PlayersTeam2[5]);
            Assert.Equal(speed, player._attributes._spd);
            Assert.Equal(0, player._equipmentSpriteIndex);
            Assert.Equal(83, match._equipmentOnFloorSpriteIndex);
            Assert.False(equipment.Bit7_IsInvisible);
            Assert.Equal(new Point(208, 304), equipment._terrainXY);
        }

        [Fact]
        public void AnInjuredPlayerIsCarriedOffByTheMedicsAndTheBenchMovesUp()
        {
            Match match = Engine.NewMatch(VersionEnum.Amiga);
            Engine.RunUntilPlay(match);
            Player injured = match.PlayersTeam2[4];
            // These are the names in the injured player's slot 4 and in slots 9-11, kept to check
            // the rotation afterwards.
            string[] names = new[] { 4, 9, 10, 11 }.Select(i => match._personsTeam2[i]._name).ToArray();
            int score1 = match.ScoreTeam1;
            // As the end of a fall leaves a player with no health.
            injured._attributes._health = 0;
            injured.Bit0_IsBusy = true;
            injured.sub_F6DC_InjuredInitMedic(match);
            Assert.True(match.Bit7_IsClockPaused && match.Bit3_IsPlayerInjured);
            Assert.False(match.EntityMedic1.Bit7_IsInvisible || match.EntityMedic2.Bit7_IsInvisible);
            // The injury alone adds 10 to the other team's score.
            Assert.Equal(score1 + 10, match.ScoreTeam1);
            // Frames run until the medics clear _playerInjured, bounded at 3000 frames.
            for (int i = 0; i < 3000 && match._playerInjured != null; i++)
                match.Iterate();
            Assert.Null(match._playerInjured);
            Assert.False(match.Bit3_IsPlayerInjured);
            Assert.True(match.EntityMedic1.Bit7_IsInvisible && match.EntityMedic2.Bit7_IsInvisible);
            // The persons from slots 9, 10 and 11 shift up to 4, 9 and 10, and the injured person
            // goes to 11.
            Assert.Equal(new[] { names[1], names[2], names[3], names[0] }, new[] { 4, 9, 10, 11 }.Select(i => match._personsTeam2[i]._name));
            Assert.Equal(1, injured._substitutions);
            // The player takes back the health stored for the person now at its attributes index,
            // which must be above 0.
            Assert.Equal(match._personAttributesTeam2[injured._personAttributesIndex]._health, injured._attributes._health);
            Assert.True(injured._attributes._health > 0);
        }

        [Fact]
        public void AKeeperAimsAtABallRightOfTheGoalThroughItsDiagonalWhenThatFallsInFront()
        {
            Match match = Engine.NewMatch(VersionEnum.Amiga);
            // Single requires team 1 to have exactly one player at position 0.
            Player keeper = match.PlayersTeam1.Single(p => p._attributes._pos == 0);
            // The keeper gets aggression 0, is off screen, and has a zone from (48, 48) to (592,
            // 1104). The ball at (400, 1050) lies inside that zone and is loose and still.
            keeper._attributes._agr = 0;
            keeper.Bit6_IsOffscreen = true;
            keeper._zoneXY1 = new Point(48, 48);
            keeper._zoneXY2 = new Point(592, 1104);
            match.EntityHoldingBall = null;
            match.EntityBall._terrainXY = new Point(400, 1050);
            match.EntityBall._velocityXY = Point.Empty;
            // The ball is 70 above the goal line at 1120 (1120 - 1050), which is where the 70
            // comes from. The expected target works out to (365, 1085).
            Engine.Call(keeper, "sub_E61A_Goalkeeper", match);
            // The diagonal meets the goal line at 400 - 70 = 330, inside 272..368: the keeper
            // aims halfway between it and the ball, and halfway down to the line at 1120.
            Assert.Equal(new Point((400 + 330) / 2, (1050 + 1120) / 2), keeper._targetXY);
        }

        [Fact]
        public void AJumpThatEndsLetsGoOfTheButtonOfTheJumpersOwnTeam()
        {
            Match match = Engine.NewMatch(VersionEnum.Amiga);
            Player jumper = match.PlayersTeam2[5];
            // From opcode 30, sub_F290 must send the jumper to opcode 18 and release the button of
            // input 2, team 2's, while input 1's stays down.
            jumper._opcodeIndex = 30;
            match._input1.Bit7_IsButton = true;
            match._input2.Bit7_IsButton = true;
            Engine.Call(jumper, "sub_F290", match);
            Assert.Equal(18, jumper._opcodeIndex);
            Assert.True(match._input1.Bit7_IsButton);
            Assert.False(match._input2.Bit7_IsButton);
        }

        [Fact]
        public void ATeamGivesEachPlayerTheGroupOfItsPositionAndInitRestoresTheGroups()
        {
            Match match = Engine.NewMatch(VersionEnum.Atari);
            Team team = match._team1;
            // Clone gives a separate grid of ints, so overwriting cell [2,3] leaves start intact
            // for comparison with what Init restores.
            int[,] start = (int[,])team._groups.Clone();
            team._groups[2, 3] = 111;
            team.Init();
            Assert.Equal(start, team._groups);
            Attributes[] attributes = match._personAttributesTeam2;
            // Each attributes entry must take the eight values from the groups row of its own
            // _pos, in the same order as the stats array.
            team.sub_903E_CopyAttributesFromGroups(attributes);
            foreach (Attributes a in attributes)
            {
                int[] stats = { a._agr, a._att, a._def, a._spd, a._thr, a._pow, a._sta, a._int };
                Assert.Equal(Enumerable.Range(0, 8).Select(i => start[a._pos, i]), stats);
            }
        }
    }
}
