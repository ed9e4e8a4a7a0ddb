/*
 * Collects everything needed to start a match in public fields that callers fill in directly,
 * including the two Team objects derived from the other settings. Check then throws a plain
 * Exception if any required part is still missing.
 */
using System;
namespace Speedball2
{
    public class MatchParam
    {
        // computed from setup
        public GameTypeEnum gameType;
        public Player[] playersTeam1;
        public Player[] playersTeam2;
        public Attributes[] attributesTeam1;
        public Attributes[] attributesTeam2;
        public Attributes attributesTemp;
        public Attributes[] attributesMarket;
        public Person[] personsTeam1;
        public Person[] personsTeam2;
        public Person personTemp;
        /// <summary>
        /// Check treats -1 in these int fields as not yet set.
        /// </summary>
        public int creditsTeam1;
        public int creditsTeam2;
        public int coinsCredits;
        public int creditsEarnablePerMatch;
        public int minCreditsEarnable;
        public int maxCreditsEarnableTeam1;
        public int maxCreditsEarnableTeam2;
        public int legDuration;
        public int initialDirTeam1;
        public bool isComputerPlayer1;
        public bool isComputerPlayer2;

        // computed from those
        public Team team1;
        public Team team2;

        /// <summary>
        /// Must be called after team1 and team2 are set, since they are checked too. Reference
        /// fields count as missing when null and int fields when equal to -1. gameType, the person
        /// fields and the two computer-player flags are not checked.
        /// </summary>
        public void Check()
        {
            if (this.playersTeam1 == null) throw new Exception();
            if (this.playersTeam2 == null) throw new Exception();
            if (this.attributesTeam1 == null) throw new Exception();
            if (this.attributesTeam2 == null) throw new Exception();
            if (this.attributesTemp == null) throw new Exception();
            if (this.attributesMarket == null) throw new Exception();
            if (this.creditsTeam1 == -1) throw new Exception();
            if (this.creditsTeam2 == -1) throw new Exception();
            if (this.coinsCredits == -1) throw new Exception();
            if (this.creditsEarnablePerMatch == -1) throw new Exception();
            if (this.minCreditsEarnable == -1) throw new Exception();
            if (this.maxCreditsEarnableTeam1 == -1) throw new Exception();
            if (this.maxCreditsEarnableTeam2 == -1) throw new Exception();
            if (this.legDuration == -1) throw new Exception();
            if (this.initialDirTeam1 == -1) throw new Exception();
            if (this.team1 == null) throw new Exception();
            if (this.team2 == null) throw new Exception();
        }
    }
}
