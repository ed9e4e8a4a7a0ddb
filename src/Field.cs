/*
 * Renders the whole playfield into one 640 by 1152 bitmap from the PitchDat tile bank, choosing a
 * builder by SpriteManager.Version. The Atari builder places 32-pixel tiles on a 20 by 36 grid by
 * hand. It draws the top half of each wall and goal upright, then flips the bank bitmaps top to
 * bottom to draw the bottom half. The Amiga builder reads a 40 by 72 map of 16-pixel tile numbers
 * from pitch.map, where a negative number asks for a flipped tile. Both builders dispose their
 * Graphics and return the bitmap.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Linq;

namespace Speedball2
{
    /// <summary>
    /// Field is a composition of tiles from the pitch bank.
    /// </summary>
    public static class Field
    {
        /// <summary>
        /// Building playfield: whole pitch (640x1152).
        /// </summary>
        /// <returns></returns>
        public static Bitmap Build()
        {
            // Any version other than Atari or Amiga throws.
            if (SpriteManager.Version == VersionEnum.Atari)
                return BuildAtari();
            else if (SpriteManager.Version == VersionEnum.Amiga)
                return BuildAmiga();
            else throw new Exception();
        }

        /// <summary>
        /// Order matters throughout. The RotateFlip calls change the bitmaps held in the bank list
        /// itself, so every draw before a flip uses the upright tile and every draw after it uses
        /// the flipped one.
        /// </summary>
        public static Bitmap BuildAtari()
        {
            List<Bitmap> bankPitchDat = SpriteManager.GetBank(BankEnum.PitchDat);
            Bitmap tileCityCornerCenter = bankPitchDat[9];

            int indexWallLeft = SpriteManager.WallLeftIndex;
            int indexWallRight = SpriteManager.WallRightIndex;

            Bitmap field = new Bitmap(640, 1152);
            Graphics g = Graphics.FromImage(field);

            // Coordinates are in tiles, and DrawTileAtari multiplies them by 32, so (0, 35) lands
            // at pixel row 1120, the last tile row that fits in 1152.
            DrawTileAtari(g, tileCityCornerCenter, 0, 0);

            DrawTileAtari(g, bankPitchDat[indexWallLeft + 0], 0, 1);
            DrawTileAtari(g, bankPitchDat[indexWallLeft + 1], 0, 2);
            DrawTileAtari(g, bankPitchDat[indexWallLeft + 2], 0, 3);
            DrawTileAtari(g, bankPitchDat[indexWallLeft + 3], 0, 4);
            DrawTileAtari(g, bankPitchDat[indexWallLeft + 2], 0, 5);
            DrawTileAtari(g, bankPitchDat[indexWallLeft + 3], 0, 6);
            DrawTileAtari(g, bankPitchDat[indexWallLeft + 2], 0, 7);
            DrawTileAtari(g, bankPitchDat[indexWallLeft + 3], 0, 8);
            DrawTileAtari(g, bankPitchDat[indexWallLeft + 2], 0, 9);
            DrawTileAtari(g, bankPitchDat[indexWallLeft + 3], 0, 10);
            DrawTileAtari(g, bankPitchDat[indexWallLeft + 4], 0, 11);
            DrawTileAtari(g, bankPitchDat[indexWallLeft + 5], 0, 12);
            DrawTileAtari(g, bankPitchDat[indexWallLeft + 5], 0, 13);
            DrawTileAtari(g, bankPitchDat[indexWallLeft + 5], 0, 14);
            DrawTileAtari(g, bankPitchDat[indexWallLeft + 5], 0, 15);
            DrawTileAtari(g, bankPitchDat[indexWallLeft + 5], 0, 16);
            DrawTileAtari(g, bankPitchDat[indexWallLeft + 2], 0, 17);

            // Offsets 10 to 13 form a 2 by 2 block over columns 0 to 1 and rows 18 to 19, so this
            // part of the wall also covers column 1.
            DrawTileAtari(g, bankPitchDat[indexWallLeft + 10], 0, 18);
            DrawTileAtari(g, bankPitchDat[indexWallLeft + 11], 1, 18);
            DrawTileAtari(g, bankPitchDat[indexWallLeft + 12], 0, 19);
            DrawTileAtari(g, bankPitchDat[indexWallLeft + 13], 1, 19);

            // Rotate180FlipX mirrors each tile top to bottom, so the tiles drawn below are
            // reflections of the upper wall. Offset 5 is not flipped, but the left side does not
            // draw it again.
            bankPitchDat[indexWallLeft + 0].RotateFlip(RotateFlipType.Rotate180FlipX);
            bankPitchDat[indexWallLeft + 1].RotateFlip(RotateFlipType.Rotate180FlipX);
            bankPitchDat[indexWallLeft + 2].RotateFlip(RotateFlipType.Rotate180FlipX);
            bankPitchDat[indexWallLeft + 3].RotateFlip(RotateFlipType.Rotate180FlipX);
            bankPitchDat[indexWallLeft + 4].RotateFlip(RotateFlipType.Rotate180FlipX);
            bankPitchDat[indexWallLeft + 8].RotateFlip(RotateFlipType.Rotate180FlipX);
            bankPitchDat[indexWallLeft + 9].RotateFlip(RotateFlipType.Rotate180FlipX);

            // The lower left wall, rows 20 to 34, uses only the tiles flipped above.
            DrawTileAtari(g, bankPitchDat[indexWallLeft + 2], 0, 20);
            DrawTileAtari(g, bankPitchDat[indexWallLeft + 3], 0, 21);
            DrawTileAtari(g, bankPitchDat[indexWallLeft + 2], 0, 22);
            DrawTileAtari(g, bankPitchDat[indexWallLeft + 3], 0, 23);
            DrawTileAtari(g, bankPitchDat[indexWallLeft + 4], 0, 24);
            DrawTileAtari(g, bankPitchDat[indexWallLeft + 3], 0, 25);
            DrawTileAtari(g, bankPitchDat[indexWallLeft + 2], 0, 26);
            DrawTileAtari(g, bankPitchDat[indexWallLeft + 8], 0, 27);
            DrawTileAtari(g, bankPitchDat[indexWallLeft + 2], 0, 28);
            DrawTileAtari(g, bankPitchDat[indexWallLeft + 3], 0, 29);
            DrawTileAtari(g, bankPitchDat[indexWallLeft + 2], 0, 30);
            DrawTileAtari(g, bankPitchDat[indexWallLeft + 3], 0, 31);
            DrawTileAtari(g, bankPitchDat[indexWallLeft + 2], 0, 32);
            DrawTileAtari(g, bankPitchDat[indexWallLeft + 1], 0, 33);
            DrawTileAtari(g, bankPitchDat[indexWallLeft + 0], 0, 34);

            // The corner tile was drawn upright at row 0; flipping it now gives the bottom corner
            // at row 35.
            tileCityCornerCenter.RotateFlip(RotateFlipType.Rotate180FlipX);
            DrawTileAtari(g, tileCityCornerCenter, 0, 35);

            // Right wall
            DrawTileAtari(g, bankPitchDat[indexWallRight + 0], 19, 1);
            DrawTileAtari(g, bankPitchDat[indexWallRight + 1], 19, 2);
            DrawTileAtari(g, bankPitchDat[indexWallRight + 2], 19, 3);
            DrawTileAtari(g, bankPitchDat[indexWallRight + 3], 19, 4);
            DrawTileAtari(g, bankPitchDat[indexWallRight + 2], 19, 5);
            DrawTileAtari(g, bankPitchDat[indexWallRight + 3], 19, 6);
            DrawTileAtari(g, bankPitchDat[indexWallRight + 2], 19, 7);
            DrawTileAtari(g, bankPitchDat[indexWallRight + 8], 19, 8);
            DrawTileAtari(g, bankPitchDat[indexWallRight + 2], 19, 9);
            DrawTileAtari(g, bankPitchDat[indexWallRight + 3], 19, 10);
            DrawTileAtari(g, bankPitchDat[indexWallRight + 4], 19, 11);
            DrawTileAtari(g, bankPitchDat[indexWallRight + 3], 19, 12);
            DrawTileAtari(g, bankPitchDat[indexWallRight + 2], 19, 13);
            DrawTileAtari(g, bankPitchDat[indexWallRight + 3], 19, 14);
            DrawTileAtari(g, bankPitchDat[indexWallRight + 2], 19, 15);

            // The right wall's 2 by 2 block sits two rows higher than the left one, at rows 16 to
            // 17 over columns 18 and 19.
            DrawTileAtari(g, bankPitchDat[indexWallRight + 10], 18, 16);
            DrawTileAtari(g, bankPitchDat[indexWallRight + 11], 19, 16);
            DrawTileAtari(g, bankPitchDat[indexWallRight + 12], 18, 17);
            DrawTileAtari(g, bankPitchDat[indexWallRight + 13], 19, 17);

            // Offsets 0 to 7 are flipped here, including offset 5, which the lower right wall then
            // repeats over rows 19 to 23.
            bankPitchDat[indexWallRight + 0].RotateFlip(RotateFlipType.Rotate180FlipX);
            bankPitchDat[indexWallRight + 1].RotateFlip(RotateFlipType.Rotate180FlipX);
            bankPitchDat[indexWallRight + 2].RotateFlip(RotateFlipType.Rotate180FlipX);
            bankPitchDat[indexWallRight + 3].RotateFlip(RotateFlipType.Rotate180FlipX);
            bankPitchDat[indexWallRight + 4].RotateFlip(RotateFlipType.Rotate180FlipX);
            bankPitchDat[indexWallRight + 5].RotateFlip(RotateFlipType.Rotate180FlipX);
            bankPitchDat[indexWallRight + 6].RotateFlip(RotateFlipType.Rotate180FlipX);
            bankPitchDat[indexWallRight + 7].RotateFlip(RotateFlipType.Rotate180FlipX);

            DrawTileAtari(g, bankPitchDat[indexWallRight + 2], 19, 18);
            DrawTileAtari(g, bankPitchDat[indexWallRight + 5], 19, 19);
            DrawTileAtari(g, bankPitchDat[indexWallRight + 5], 19, 20);
            DrawTileAtari(g, bankPitchDat[indexWallRight + 5], 19, 21);
            DrawTileAtari(g, bankPitchDat[indexWallRight + 5], 19, 22);
            DrawTileAtari(g, bankPitchDat[indexWallRight + 5], 19, 23);
            DrawTileAtari(g, bankPitchDat[indexWallRight + 4], 19, 24);
            DrawTileAtari(g, bankPitchDat[indexWallRight + 3], 19, 25);
            DrawTileAtari(g, bankPitchDat[indexWallRight + 2], 19, 26);
            DrawTileAtari(g, bankPitchDat[indexWallRight + 3], 19, 27);
            DrawTileAtari(g, bankPitchDat[indexWallRight + 2], 19, 28);
            DrawTileAtari(g, bankPitchDat[indexWallRight + 3], 19, 29);
            DrawTileAtari(g, bankPitchDat[indexWallRight + 2], 19, 30);
            DrawTileAtari(g, bankPitchDat[indexWallRight + 3], 19, 31);
            DrawTileAtari(g, bankPitchDat[indexWallRight + 2], 19, 32);
            DrawTileAtari(g, bankPitchDat[indexWallRight + 1], 19, 33);
            DrawTileAtari(g, bankPitchDat[indexWallRight + 0], 19, 34);

            // goals
            DrawTileAtari(g, bankPitchDat[0], 1, 1);

            // Tiles 1 and 2 alternate across columns 2 to 17 (i = 7 gives columns 16 and 17),
            // between end tiles at columns 1 and 18, forming the top goal row.
            for (int i = 0; i < 8; i++)
            {
                DrawTileAtari(g, bankPitchDat[1], 2 + i * 2, 1);
                DrawTileAtari(g, bankPitchDat[2], 3 + i * 2, 1);
            }

            DrawTileAtari(g, bankPitchDat[3], 18, 1);

            // Tile 7 lines column 1 over rows 2 to 17 and 20 to 33, and tile 8 lines column 18
            // over rows 2 to 15 and 18 to 33, leaving room for each wall's 2 by 2 block.
            for (int i = 0; i < 16; i++)
                DrawTileAtari(g, bankPitchDat[7], 1, 2 + i);

            for (int i = 0; i < 14; i++)
                DrawTileAtari(g, bankPitchDat[7], 1, 0x14 + i);

            for (int i = 0; i < 14; i++)
                DrawTileAtari(g, bankPitchDat[8], 18, 0x02 + i);

            for (int i = 0; i < 16; i++)
                DrawTileAtari(g, bankPitchDat[8], 18, 0x12 + i);
            
            // Flipping tiles 0 to 3 lets the same row pattern serve as the bottom goal at row 34.
            bankPitchDat[0].RotateFlip(RotateFlipType.Rotate180FlipX);
            bankPitchDat[1].RotateFlip(RotateFlipType.Rotate180FlipX);
            bankPitchDat[2].RotateFlip(RotateFlipType.Rotate180FlipX);
            bankPitchDat[3].RotateFlip(RotateFlipType.Rotate180FlipX);

            DrawTileAtari(g, bankPitchDat[0], 1, 34);

            for (int i = 0; i < 8; i++)
            {
                DrawTileAtari(g, bankPitchDat[1], 2 + i * 2, 34);
                DrawTileAtari(g, bankPitchDat[2], 3 + i * 2, 34);
            }

            DrawTileAtari(g, bankPitchDat[3], 18, 34);

            // red/blue center
            for (int i = 0; i < 16; i++)
            {
                // Tile 4 fills columns 2 to 17 on rows 6 to 7, 16 to 19 and 28 to 29. The big
                // squares below fill rows 2 to 5, 8 to 15, 20 to 27 and 30 to 33, so rows 2 to 33
                // of those columns are fully covered.
                for (int j = 0; j < 2; j++)
                    DrawTileAtari(g, bankPitchDat[4], 2 + i, 6 + j);

                for (int j = 0; j < 4; j++)
                    DrawTileAtari(g, bankPitchDat[4], 2 + i, 16 + j);

                for (int j = 0; j < 2; j++)
                    DrawTileAtari(g, bankPitchDat[4], 2 + i, 28 + j);
            }

            // ExtractBitmap receives 0, 15, 32 and 2 here. DrawBigSquareAtari lays the strips
            // taken from tiles 5 and 6 across the middle of each square.
            Bitmap centerCircleSquareRedLeft = bankPitchDat[5].ExtractBitmap(0, 0xf * 8 / 8, 4 * 8, 2 * 8 / 8);
            Bitmap centerCircleSquareBlueLeft = bankPitchDat[6].ExtractBitmap(0, 0xf * 8 / 8, 4 * 8, 2 * 8 / 8);

            // x runs 2, 4, ... 16, so each 64-pixel square spans two columns, with tile 5 on the
            // left and tile 6 on the right.
            for (int i = 0; i < 8; i++)
            {
                for (int j = 0; j < 2; j++)
                    DrawBigSquareAtari(g, bankPitchDat[5], bankPitchDat[6], centerCircleSquareRedLeft, centerCircleSquareBlueLeft, 2 + i * 2, 2 + j * 2);
                for (int j = 0; j < 4; j++)
                    DrawBigSquareAtari(g, bankPitchDat[5], bankPitchDat[6], centerCircleSquareRedLeft, centerCircleSquareBlueLeft, 2 + i * 2, 8 + j * 2);
                for (int j = 0; j < 4; j++)
                    DrawBigSquareAtari(g, bankPitchDat[5], bankPitchDat[6], centerCircleSquareRedLeft, centerCircleSquareBlueLeft, 2 + i * 2, 0x14 + j * 2);
                for (int j = 0; j < 2; j++)
                    DrawBigSquareAtari(g, bankPitchDat[5], bankPitchDat[6], centerCircleSquareRedLeft, centerCircleSquareBlueLeft, 2 + i * 2, 0x1e + j * 2);
            }

            // The arguments evaluate to 0, 0, 32 and 1. These strips are drawn over the bottom
            // goal row after it has been drawn, with tile 5's strip in the even columns and tile
            // 6's in the odd columns from 2 to 17.
            Bitmap redWindLeft = bankPitchDat[5].ExtractBitmap(0, 0, 4 * 8, 1 * 8 / 8);
            Bitmap blueWindLeft = bankPitchDat[6].ExtractBitmap(0, 0, 4 * 8, 1 * 8 / 8);

            for (int i = 0; i < 8; i++)
            {
                DrawTileAtari(g, redWindLeft, 2 + i * 2, 34);
                DrawTileAtari(g, blueWindLeft, 3 + i * 2, 34);
            }

            g.Dispose();
            return field;
        }

        /// <summary>
        /// Unlike the Atari builder, this one never changes the bank bitmaps, because flipped tiles
        /// are drawn from clones.
        /// </summary>
        public static Bitmap BuildAmiga()
        {
            List<Bitmap> bankPitchDat = SpriteManager.GetBank(BankEnum.PitchDat);

            Bitmap field = new Bitmap(640, 1152);
            Graphics g = Graphics.FromImage(field);
            // pitch.map is read as 40 by 72 signed 16-bit words, row by row, one for each 16-pixel
            // cell, which exactly fills 640 by 1152.
            byte[] bytesPitch = SpriteManager.GetBankBytes("pitch.map");
            Dictionary<int, Bitmap> flippedTiles = new Dictionary<int, Bitmap>();
            g.Clear(Color.Red);

            for (int j = 0; j < 72; j++)
            {
                for (int i = 0; i < 40; i++)
                {
                    // Cell (i, j) is word j * 40 + i, at twice that byte offset; for example, i =
                    // 3 and j = 2 reads word 83 at offset 166.
                    int index = bytesPitch.ReadWordSigned((j * 40 + i) * 2);
                    // A 0 in the map is drawn as tile number 162.
                    if (index == 0) index = 162;
                    // Map numbers are 1-based: a value n from 1 to the bank size draws
                    // bankPitchDat[n - 1].
                    if (index >= 1 && index <= bankPitchDat.Count)
                        DrawTileAmiga(g, bankPitchDat[index - 1], i, j);
                    else
                    {
                        // Any other value is negated and drawn as a 1-based tile flipped top to
                        // bottom, so -5 draws a flipped copy of bankPitchDat[4].
                        index = -index;
                        // Each flipped tile is cloned and flipped only once, then cached by its
                        // 0-based index for every later cell that asks for it.
                        if (!flippedTiles.ContainsKey(index - 1))
                        {
                            Bitmap bitmap = (Bitmap)bankPitchDat[index - 1].Clone();
                            bitmap.RotateFlip(RotateFlipType.Rotate180FlipX);
                            flippedTiles.Add(index - 1, bitmap);
                        }
                        DrawTileAmiga(g, flippedTiles[index - 1], i, j);
                    }
                }
            }

            g.Dispose();
            return field;
        }

        /// <summary>
        /// These map tile coordinates to pixels: Atari cell (19, 34) lands at (608, 1088) and Amiga
        /// cell (39, 71) at (624, 1136).
        /// </summary>
        private static void DrawTileAtari(Graphics g, Bitmap bitmap, int x, int y) { g.DrawImage(bitmap, x * 32, y * 32); }
        private static void DrawTileAmiga(Graphics g, Bitmap bitmap, int x, int y) { g.DrawImage(bitmap, x * 16, y * 16); }

        /// <summary>
        /// Draws a 2 by 2 block with the left bitmap in column x and the right one in column x + 1,
        /// then lays the two middle strips across the seam between its rows.
        /// </summary>
        private static void DrawBigSquareAtari(Graphics g, Bitmap bitmapSquareLeft, Bitmap bitmapSquareRight, Bitmap bitmapMiddleLeft, Bitmap bitmapMiddleRight, int x, int y)
        {
            DrawTileAtari(g, bitmapSquareLeft, x + 0, y + 0);
            DrawTileAtari(g, bitmapSquareRight, x + 1, y + 0);
            DrawTileAtari(g, bitmapSquareLeft, x + 0, y + 1);
            DrawTileAtari(g, bitmapSquareRight, x + 1, y + 1);
            // The strips start one pixel above the boundary between the block's two tile rows, for
            // example at pixel row 95 when y is 2.
            g.DrawImage(bitmapMiddleLeft, x * 32, (y + 1) * 32 - 1);
            g.DrawImage(bitmapMiddleRight, (x + 1) * 32, (y + 1) * 32 - 1);
        }
    }
}
