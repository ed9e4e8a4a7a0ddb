/*
 * Declares the enumerations used across the Speedball2 namespace.
 */
namespace Speedball2
{
    /// <summary>
    /// Values follow declaration order from 0, so Team1 is 0 and Market is 3, and reordering
    /// members changes any number stored or cast from them.
    /// </summary>
    public enum AttributesTypeEnum
    {
        Team1,
        Temp,
        Team2,
        Market
    }

    public enum BankEnum
    {
        ZZZ,
        PitchDat,
        DiamondDat,
        DmndfontSpr,
        StatusDat,
        DigitSpr,
        Entities,
        PlayersSpr,
        PlayersSprBlue
    }

    public enum BitmapEnum
    {
        PanelGoal,
        PanelInjured,
        PanelBackground,
        Status
    }

    public enum GameTypeEnum
    {
        Knockout,
        League,
        Cup,
        ReplayGoals,
        Demo,
        TwoPlayers,
        Practice
    }

    public enum SideEnum
    {
        /// <summary>
        /// Declaration order makes Red_0 equal 0 and Blue_1 equal 1, as the names state.
        /// </summary>
        Red_0,
        Blue_1
    }

    public enum StepModeEnum
    {
        Normal,
        StepByStep,
        FastForward
    }

    /// <summary>
    /// Explicit values mean int casts give these numbers rather than positions; None is 0, so it is
    /// the default of an unset TextEnum.
    /// </summary>
    public enum TextEnum
    {
        None = 0,
        Replay = 3768,
        HalfTime = 3779,
        MatchOver = 3804,
        GameOver = 3838,
        Team1Scored = 3851,
        Team2Scored = 3862,
        Injured = 3873,
        OwnGoal = 3896,
        Goal = 3908,
        VS = 3919,
        Player1Full = 25014,
        Player1Short = 25268
    }

    public enum VersionEnum
    {
        Atari,
        Amiga
    }
}
