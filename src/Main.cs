/*
 * A WinForms window drives the game with a 32 ms timer and three stepping modes. The static
 * StepMode setter does the switching: StepByStep stops the timer, Normal starts it and draws every
 * frame, and FastForward stops the timer and chains updates through Paint instead. A left click
 * advances one frame or pauses. A right click moves StepByStep to Normal, Normal to FastForward,
 * and FastForward back to Normal. Arrow keys and Control set player 1's input bits and take that
 * player away from the computer, and Space dumps match state.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Speedball2
{
    public partial class Main : Form
    {
        private DoubleBufferedPanel _doubleBufferedPanelUI;
        /// <summary>
        /// The StepMode setter uses the static _timer, so the mode can only be set after a Main has
        /// created its timer.
        /// </summary>
        public static StepModeEnum _stepMode = StepModeEnum.StepByStep;
        private Game _game;
        private static Timer _timer;
        private int _stopAtFrame;
        /// <summary>
        /// These players are passed to DumpState when Space is pressed. Here it is only index 2 of
        /// Team1.
        /// </summary>
        private List<Entity> _dumpPlayers = new List<Entity>();

        public Main(VersionEnum version)
        {
            InitializeComponent();

            SpriteManager spriteManager = new SpriteManager(version);

            _game = new Game();
            _timer = new Timer();
            _timer.Interval = 32;
            _timer.Tick += _timer_Tick;

            _dumpPlayers.Clear();
            _dumpPlayers.Add(_game._match.PlayersTeam1[2]);

            // -1 means there is no stop frame, so the window starts in Normal mode. Any other
            // value fast-forwards and pauses one frame before it.
            _stopAtFrame = -1;

            if (Game._debug)
                _stopAtFrame = -1;

            if (_stopAtFrame != -1)
                StepMode = StepModeEnum.FastForward;
            else
                StepMode = StepModeEnum.Normal;
        }

        private void _timer_Tick(object sender, EventArgs e)
        {
            if (_stepMode == StepModeEnum.Normal)
                DoUpdate();
        }

        public static StepModeEnum StepMode
        {
            get
            {
                return _stepMode;
            }
            set
            {
                _stepMode = value;

                if (_stepMode == StepModeEnum.StepByStep)
                {
                    Match._noDrawing = false;
                    _timer.Stop();
                }
                else if (_stepMode == StepModeEnum.Normal)
                {
                    Match._noDrawing = false;
                    _timer.Start();
                }
                else if (_stepMode == StepModeEnum.FastForward)
                {
                    Match._noDrawing = true;
                    _timer.Stop();
                }
            }
        }

        private void DoUpdate()
        {
            // With a stop frame of 500, reaching frame 499 switches to step-by-step, and the else
            // branch below turns drawing on for this update.
            if (_game._match._frame == _stopAtFrame - 1)
                StepMode = StepModeEnum.StepByStep;

            if (StepMode == StepModeEnum.FastForward)
            {
                if (_game._match._frame < _stopAtFrame)
                {
                    // Frames are thinned while far from the stop frame: the interval is
                    // remaining² / 10000, never below 10, and only frames that are multiples of it
                    // are drawn. With 2000 frames left it is 400; with 300 left, 9 is raised to 10.
                    int drawInterval = _stopAtFrame - _game._match._frame;
                    drawInterval = drawInterval * drawInterval / 10000;
                    if (drawInterval < 10)
                        drawInterval = 10;
                    Match._noDrawing = (_game._match._frame % drawInterval != 0);
                }
                else
                    Match._noDrawing = false;
            }
            else
                Match._noDrawing = false;


            // When Update returns true, stepping stops. From fast-forward, one more update runs at
            // once with drawing switched back on, so the paused screen shows a drawn frame.
            if (_game.Update())
            {
                if (StepMode == StepModeEnum.FastForward)
                {
                    StepMode = StepModeEnum.StepByStep;
                    DoUpdate();
                }
                else
                    StepMode = StepModeEnum.StepByStep;
            }

            // Invalidate queues a Paint. In fast-forward that Paint calls DoUpdate again, and this
            // loop keeps fast-forward running while the timer is stopped.
            _doubleBufferedPanelUI.Invalidate();
        }

        private void _doubleBufferedPanelUI_Paint(object sender, PaintEventArgs e)
        {
            e.Graphics.DrawImage(_game.Screen, 0, 0);

            if (_stepMode == StepModeEnum.FastForward)
            {
                DoUpdate();
            }
        }

        private void _doubleBufferedPanelUI_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                if (StepMode == StepModeEnum.StepByStep)
                    DoUpdate();
                else
                    StepMode = StepModeEnum.StepByStep;
            }
            if (e.Button == MouseButtons.Right)
            {
                if (_stepMode == StepModeEnum.StepByStep)
                {
                    StepMode = StepModeEnum.Normal;
                }
                else if (_stepMode == StepModeEnum.Normal)
                {
                    StepMode = StepModeEnum.FastForward;
                    // The setter has just stopped the timer, so this call starts the Paint-driven
                    // chain. Without it, no update would run until the panel next repaints.
                    DoUpdate();
                }
                else if (_stepMode == StepModeEnum.FastForward)
                {
                    StepMode = StepModeEnum.Normal;
                }
            }
        }

        private void _doubleBufferedPanelUI_MouseUp(object sender, MouseEventArgs e)
        {
        }

        private void Main_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            // Any key press or release clears the computer-player flag, which hands player 1 to
            // the keyboard.
            if (_game._match.Bit0_IsComputerPlayer1)
                _game._match.Bit0_IsComputerPlayer1 = false;

            if (e.KeyCode == Keys.Up)
            {
                _game._match._input1.Bit0_IsUp = true;
            }

            if (e.KeyCode == Keys.Down)
            {
                _game._match._input1.Bit1_IsDown = true;
            }

            if (e.KeyCode == Keys.Left)
            {
                _game._match._input1.Bit2_IsLeft = true;
            }

            if (e.KeyCode == Keys.Right)
            {
                _game._match._input1.Bit3_IsRight = true;
            }

            // Control sets Bit7 on press and clears it on release.
            if (e.KeyCode == Keys.ControlKey)
                _game._match._input1.Bit7_IsButton = true;

            if (e.KeyCode == Keys.Space)
            {
                // The output window is cleared before the chosen players' state is printed.
                ExtensionMethods.VstClearOutputWindow();
                _game._match.DumpState(_dumpPlayers);
            }
        }

        private void Main_KeyUp(object sender, KeyEventArgs e)
        {
            if (_game._match.Bit0_IsComputerPlayer1)
                _game._match.Bit0_IsComputerPlayer1 = false;

            // Releasing a key clears only its own bit, so the other held keys stay set.
            if (e.KeyCode == Keys.Up) _game._match._input1.Bit0_IsUp = false;
            if (e.KeyCode == Keys.Down) _game._match._input1.Bit1_IsDown = false;
            if (e.KeyCode == Keys.Left) _game._match._input1.Bit2_IsLeft = false;
            if (e.KeyCode == Keys.Right) _game._match._input1.Bit3_IsRight = false;
            if (e.KeyCode == Keys.ControlKey) _game._match._input1.Bit7_IsButton = false;
        }
    }
}
