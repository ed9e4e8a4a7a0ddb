/*
 * Draws on-screen panel messages from font sprites. A static table, filled once by the static
 * constructor, holds a Text for each listed TextEnum value, read from the Atari disk at the
 * address given by the enum value itself. DrawTextGeneric paints the panel background and the
 * current message. For the half-time, versus and scoring messages it also adds team short names,
 * and it counts down _timer while a scoring message is shown.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Speedball2
{
    public class TextPanel
    {
        private static Dictionary<TextEnum, Text> _texts;
        public TextEnum _text;
        public int _timer;

        public TextPanel()
        {
            _text = TextEnum.None;
            _timer = 0;
        }

        static TextPanel()
        {
            _texts = new Dictionary<TextEnum, Text>();

            AddText(TextEnum.Replay);
            AddText(TextEnum.HalfTime);
            AddText(TextEnum.MatchOver);
            AddText(TextEnum.GameOver);
            AddText(TextEnum.Team1Scored);
            AddText(TextEnum.Team2Scored);
            AddText(TextEnum.Injured);
            AddText(TextEnum.OwnGoal);
            AddText(TextEnum.Goal);
            AddText(TextEnum.VS);
            AddText(TextEnum.Player1Full);
            AddText(TextEnum.Player1Short);
        }

        public void DrawTextGeneric(Match match, Graphics g)
        {
            g.DrawImage(SpriteManager.GetBitmap(BitmapEnum.PanelBackground), 16, 8);

            this.DrawText(g, _text);

            // Team names are moved by writing their second byte, which DrawText reads as the row
            // when the first byte is a position code below 0x20. The write changes the byte array
            // held by the team's Text itself.
            if (_text == TextEnum.HalfTime || _text == TextEnum.VS)
            {
                if (_text == TextEnum.HalfTime)
                    this.DrawText(g, TextEnum.VS);

                Text team1 = match._team1._textShortName;
                // Row 6 puts team 1 at pixel y 24 and row 0x0c puts team 2 at y 48; in a practice
                // match team 2 is left out.
                team1.Bytes[1] = 6;
                this.DrawText(g, team1);

                if (match.GameType != GameTypeEnum.Practice)
                {
                    Text team2 = match._team2._textShortName;

                    team2.Bytes[1] = 0x0c;
                    this.DrawText(g, team2);
                }
            }
            else if (_text == TextEnum.Team1Scored)
            {
                Text team1 = match._team1._textShortName;
                team1.Bytes[1] = 7;
                this.DrawText(g, team1);
                // Only the scoring messages count _timer down, once per draw.
                _timer--;
            }
            else if (_text == TextEnum.Team2Scored)
            {
                Text team2 = match._team2._textShortName;
                team2.Bytes[1] = 7;
                this.DrawText(g, team2);
                _timer--;
            }
        }

        public void DrawText(Graphics g, TextEnum text)
        {
            this.DrawText(g, TextPanel.GetText(text));
        }

        public void DrawText(Graphics g, Text text)
        {
            List<Bitmap> fontBank = SpriteManager.GetBank(BankEnum.DmndfontSpr);
            Point p = new Point(-1, -1);

            // A byte below 0x20 starts a (column, row) pair in 8 by 4 pixel units, 0x20 moves one
            // column right, and any other byte draws glyph byte - 0x41. For example, 3, 6, 0x41,
            // 0x42 draws glyphs 0 and 1 at (24, 24) and (32, 24). A space before any position pair
            // throws.
            for (int i = 0; i < text.Bytes.Length; i++)
            {
                int letterIndex = text.Bytes[i];
                if (letterIndex == 0x20)
                {
                    if (p.X == -1 || p.Y == -1) throw new Exception();
                    else p.X += 1;
                }
                else if (letterIndex < 0x20)
                {
                    p.X = text.Bytes[i];
                    p.Y = text.Bytes[++i];
                }
                else
                {
                    g.DrawImage(fontBank[letterIndex - 0x41], p.X * 8, p.Y * 4);
                    p.X += 1;
                }
            }
        }

        public static Text GetText(TextEnum text)
        {
            // Only the values added in the static constructor are present, so any other TextEnum
            // value throws here.
            if (!TextPanel._texts.ContainsKey(text)) throw new Exception();
            else return TextPanel._texts[text];
        }

        private static void AddText(TextEnum text)
        {
            TextPanel._texts[text] = new Text(Game.AtariDisk, Game.AtariRamToDisk((int)text));
        }
    }
}
