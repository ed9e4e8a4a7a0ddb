/*
 * Drives the program the way a user would. Each test builds a Main window for one version, builds
 * the SpriteManager alone, or runs the built executable in its own process. Tests that hold a
 * window act through its private key, mouse and update handlers, reached by reflection through
 * Engine. Results are read back from the Match behind Main's Game, from static state on Main and
 * SpriteManager, and from files written into a fresh temporary working folder.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Speedball2.Tests
{
    /// <summary>
    /// One test for each thing a user does with the program, through Main or the classes as Main
    /// joins them. Main needs a display: the tests run under Xvfb.
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// Main keeps its Game in the private field _game, and the match under test is that game's
        /// _match.
        /// </summary>
        static Match MatchOf(Main main)
        {
            return Engine.Get<Game>(main, "_game")._match;
        }

        /// <summary>
        /// A press goes through the PreviewKeyDown handler and a release through KeyUp. Each is
        /// called with the window as sender, as the form itself would call them.
        /// </summary>
        static void Key(Main main, Keys key, bool down)
        {
            if (down)
                Engine.Call(main, "Main_PreviewKeyDown", main, new PreviewKeyDownEventArgs(key));
            else
                Engine.Call(main, "Main_KeyUp", main, new KeyEventArgs(key));
        }

        /// <summary>
        /// Only the button matters to the test: the click count is 1, and the position and wheel
        /// delta are zero.
        /// </summary>
        static void Click(Main main, MouseButtons button)
        {
            Engine.Call(main, "_doubleBufferedPanelUI_MouseDown", main, new MouseEventArgs(button, 1, 0, 0, 0));
        }

        /// <summary>
        /// Returns how many pixels satisfy test. The lock asks for 32bppArgb so each pixel arrives
        /// as one int whatever the stored format. Rows are copied one by one because Stride can be
        /// longer than a row's pixels. The bits are unlocked before any pixel is tested.
        /// </summary>
        static int CountPixels(Bitmap bitmap, Func<Color, bool> test)
        {
            BitmapData data = bitmap.LockBits(new Rectangle(Point.Empty, bitmap.Size), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            int[] pixels = new int[bitmap.Width * bitmap.Height];
            for (int y = 0; y < bitmap.Height; y++)
                System.Runtime.InteropServices.Marshal.Copy(data.Scan0 + y * data.Stride, pixels, y * bitmap.Width, bitmap.Width);
            bitmap.UnlockBits(data);
            int count = 0;
            foreach (int pixel in pixels)
                if (test(Color.FromArgb(pixel)))
                    count++;
            return count;
        }

        [Fact]
        public void StartAmigaOpensAKnockoutOfTwoComputerTeamsOnAPitchFromThePitchMap()
        {
            using (Main main = new Main(VersionEnum.Amiga))
            {
                Match match = MatchOf(main);
                Assert.Equal(VersionEnum.Amiga, SpriteManager.Version);
                Assert.Equal(new Size(320, 200), match.Screen.Size);
                Assert.Equal(GameTypeEnum.Knockout, match.GameType);
                Assert.NotSame(match._team1, match._team2);
                Assert.True(match.Bit0_IsComputerPlayer1 && match.Bit1_IsComputerPlayer2);
                Assert.Equal(StepModeEnum.Normal, Main.StepMode);
                // _timer is static, so it is read off the Main type with no instance, and its tick
                // interval must be 32 ms.
                Assert.Equal(32, Engine.Get<System.Windows.Forms.Timer>(typeof(Main), "_timer").Interval);
                // BuildAmiga clears the pitch to red, then every pitch.map word paints its tile.
                Bitmap field = Engine.Get<Bitmap>(match, "_field");
                // With no red pixel left, the tiles have covered the whole 640x1152 pitch bitmap.
                Assert.Equal(new Size(640, 1152), field.Size);
                Assert.Equal(0, CountPixels(field, c => c.ToArgb() == Color.Red.ToArgb()));
            }
        }

        [Fact]
        public void AnUnknownFirstArgumentKeepsAmiga()
        {
            // Runs the built program under mono in its own process, in an empty folder, with a
            // first argument it does not know. An Amiga folder and no Atari folder show which
            // version it started.
            string folder = Engine.NewFolder();
            // The build's copy, beside its .config (xunit runs a shadow copy without it).
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MatchEngine.exe");
            // The executable path is quoted so a space in it does not split the arguments.
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + exe + "\" -Unknown");
            start.WorkingDirectory = folder;
            start.UseShellExecute = false;
            start.RedirectStandardError = true;
            using (Process process = Process.Start(start))
            {
                string map = Path.Combine(folder, "Amiga", "pitch.map");
                // Waits up to 600 polls of 100 ms for pitch.map to appear or the process to end.
                // It then waits two more seconds, so a failure just after the export still has
                // time to close the window.
                for (int i = 0; i < 600 && !File.Exists(map) && !process.HasExited; i++)
                    Thread.Sleep(100);
                Thread.Sleep(2000);
                bool running = !process.HasExited;
                if (running)
                    process.Kill();
                // Standard error is read only when the process ended on its own, so the message
                // shows why the window closed.
                Assert.True(running, "the window closed: " + (running ? "" : process.StandardError.ReadToEnd()));
                Assert.True(File.Exists(map));
                Assert.False(Directory.Exists(Path.Combine(folder, "Atari")));
            }
        }

        [Fact]
        public void StartAtariBuildsThePitchFromTilesAndLaunchesTheBall()
        {
            using (Main main = new Main(VersionEnum.Atari))
            {
                Match match = MatchOf(main);
                Assert.Equal(VersionEnum.Atari, SpriteManager.Version);
                // The Atari pitch bank must hold 38 tiles.
                Assert.Equal(38, SpriteManager.GetBank(BankEnum.PitchDat).Count);
                // Every pixel of the 640x1152 pitch comes from a tile.
                Bitmap field = Engine.Get<Bitmap>(match, "_field");
                Assert.Equal(0, CountPixels(field, c => c.A == 0));
                // Once the launch is over and the clock runs, the ball must be visible.
                Engine.RunUntilPlay(match);
                Assert.False(match.EntityBall.Bit7_IsInvisible);
            }
        }

        [Fact]
        public void AStartWithoutTheVersionFolderExportsEveryBankAndRawSection()
        {
            string folder = Engine.NewFolder();
            // The folder is empty, so no Atari folder exists and the constructor exports. The
            // using block restores the previous working folder afterwards.
            using (Engine.InFolder(folder))
                new SpriteManager(VersionEnum.Atari);
            string sprites = Path.Combine(folder, "Atari", "sprites");
            // players.spr: the 120 frames of its first section, then the 2 of its second.
            Assert.Equal(122, Directory.GetFiles(Path.Combine(sprites, "players_spr"), "*.png").Length);
            using (Bitmap frame = new Bitmap(Path.Combine(sprites, "players_spr", "121.png")))
                Assert.Equal(new Size(32, 32), frame.Size);
            // The raw file is kept whole. 61440 bytes for 120 frames and 1024 bytes for 2 frames
            // both come to 512 bytes per frame.
            Assert.Equal(61440 + 1024, new FileInfo(Path.Combine(sprites, "players.spr")).Length);
            Assert.Equal(28495, new FileInfo(Path.Combine(folder, "Atari", "screens", "doors.pc1")).Length);
            // A section without a palette is kept raw only.
            Assert.True(File.Exists(Path.Combine(folder, "Atari", "fonts", "lastfont.spr")));
            Assert.False(Directory.Exists(Path.Combine(folder, "Atari", "fonts", "lastfont_spr")));
            // Once the folder is there, a start writes nothing.
            File.Delete(Path.Combine(sprites, "players.spr"));
            using (Engine.InFolder(folder))
                new SpriteManager(VersionEnum.Atari);
            // The deleted file stays missing, so the second start did not fill the gap.
            Assert.False(File.Exists(Path.Combine(sprites, "players.spr")));
        }

        [Fact]
        public void TheMatchPlaysBothLegsToMatchOverAndTheWindowDropsToStepMode()
        {
            using (Main main = new Main(VersionEnum.Amiga))
            {
                Match match = MatchOf(main);
                int throws = 0;
                // Each DoUpdate call runs one update of the window. The loop ends once Main leaves
                // Normal mode, or after 30000 calls. A call counts as a throw when the thrower
                // changed across it, or when the thrower read before it is throwing.
                for (int i = 0; i < 30000 && Main.StepMode == StepModeEnum.Normal; i++)
                {
                    Player thrower = match.PlayerThrower;
                    Engine.Call(main, "DoUpdate");
                    if (match.PlayerThrower != thrower || thrower.Bit2_IsThrowing)
                        throws++;
                }
                // At match over, the window switches itself to StepByStep.
                Assert.Equal(StepModeEnum.StepByStep, Main.StepMode);
                Assert.Equal(2, match.Leg);
                Assert.True(throws > 0);
                // Every player ends on a presentation spot. Team 1 uses the spot of its own index,
                // and team 2 the spots from 9 onwards.
                foreach (Player player in match.PlayersTeam1)
                    Assert.Equal(Player.GetPresentationXY(player._index), player._terrainXY);
                foreach (Player player in match.PlayersTeam2)
                    Assert.Equal(Player.GetPresentationXY(9 + player._index), player._terrainXY);
            }
        }

        [Fact]
        public void AnyKeyHandsTeamOneToTheKeyboardWhoseArrowsAndCtrlDriveItsPlayer()
        {
            using (Main main = new Main(VersionEnum.Amiga))
            {
                Match match = MatchOf(main);
                Engine.RunUntilPlay(match);
                // The first key press takes team 1 off the computer at once and sets the matching
                // input flag.
                Key(main, Keys.Right, true);
                Assert.False(match.Bit0_IsComputerPlayer1);
                Assert.True(match._input1.Bit3_IsRight);
                // The player with input runs right for as long as the key is down (held keys
                // repeat, which also sets the flag again after the engine clears the inputs).
                int framesRight = 0;
                // framesRight counts frames in a row where the input player faces direction 2 and
                // moves right with no vertical speed. A frame where that player is busy or off
                // screen neither counts nor resets. Only a free, onscreen player doing something
                // else starts the count over. 400 frames bound the wait for 10.
                for (int i = 0; i < 400 && framesRight < 10; i++)
                {
                    Key(main, Keys.Right, true);
                    match.Iterate();
                    Player player = match.PlayerHavingInputTeam1;
                    if (player._dir == 2 && player._velocityXY.X > 0 && player._velocityXY.Y == 0)
                        framesRight++;
                    else if (!player.Bit0_IsBusy && player.IsOnscreen_Margin16(match.ScrollXY))
                        framesRight = 0;
                }
                Assert.Equal(10, framesRight);
                Key(main, Keys.Right, false);
                Assert.False(match._input1.Bit3_IsRight);
                // Ctrl: a throw with the ball, else a jump or a tackle.
                Key(main, Keys.ControlKey, true);
                Assert.True(match._input1.Bit7_IsButton);
                bool acted = false;
                // ready is taken before the frame and acted after it, so the action must start
                // within that one frame from a player who was free, onscreen and playing.
                for (int i = 0; i < 400 && !acted; i++)
                {
                    Key(main, Keys.ControlKey, true);
                    Player player = match.PlayerHavingInputTeam1;
                    bool ready = !player.Bit0_IsBusy && player.IsOnscreen_Margin16(match.ScrollXY) && !match.Bit7_IsClockPaused;
                    match.Iterate();
                    // A throw, a jump, or a shove (60758, then 62178 once it checks for a hit).
                    acted = ready && player.Bit0_IsBusy && (player.Bit2_IsThrowing || player.Bit1_IsJumping || player._pThink == 60758 || player._pThink == 62178);
                }
                Assert.True(acted);
                Key(main, Keys.ControlKey, false);
                Assert.False(match._input1.Bit7_IsButton);
            }
        }

        [Fact]
        public void LeftClickPausesAndStepsRightClickCyclesTheModes()
        {
            using (Main main = new Main(VersionEnum.Amiga))
            {
                Match match = MatchOf(main);
                // A left click while running stops the window in StepByStep.
                Click(main, MouseButtons.Left);
                Assert.Equal(StepModeEnum.StepByStep, Main.StepMode);
                int frame = match._frame;
                // In StepByStep, each further left click runs exactly one frame.
                Click(main, MouseButtons.Left);
                Assert.Equal(frame + 1, match._frame);
                // Right clicks cycle StepByStep, Normal, FastForward, then Normal again. By the
                // time FastForward is reached, exactly one more frame has run.
                Click(main, MouseButtons.Right);
                Assert.Equal(StepModeEnum.Normal, Main.StepMode);
                Click(main, MouseButtons.Right);
                Assert.Equal(StepModeEnum.FastForward, Main.StepMode);
                Assert.Equal(frame + 2, match._frame);
                Click(main, MouseButtons.Right);
                Assert.Equal(StepModeEnum.Normal, Main.StepMode);
            }
        }

        [Fact]
        public void SpaceDumpsTheRandomStateAndPlayerTwoAndSavesTheScreen()
        {
            string folder = Engine.NewFolder();
            using (Engine.InFolder(folder))
            using (Main main = new Main(VersionEnum.Amiga))
            {
                // Console output is captured only around the key press and restored in finally, so
                // a throwing handler cannot leave the runner's console redirected.
                TextWriter console = Console.Out;
                StringWriter output = new StringWriter();
                Console.SetOut(output);
                try
                {
                    Key(main, Keys.Space, true);
                }
                finally
                {
                    Console.SetOut(console);
                }
                string text = output.ToString();
                // The dump must begin with both random states as 8-digit upper-case hex, separated
                // by a space, and must include the text Player 2 (2).
                Assert.StartsWith(string.Format("{0:X8} {1:X8}", Game.myRandom._state1, Game.myRandom._state2), text);
                Assert.Contains("Player 2 (2)", text);
                // Main was created inside the temporary folder, so screen.png lands there, saved
                // at the 320x200 screen size.
                using (Bitmap screen = new Bitmap(Path.Combine(folder, "screen.png")))
                    Assert.Equal(new Size(320, 200), screen.Size);
            }
        }
    }
}
