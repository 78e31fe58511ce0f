/*
 * Checks the rules under the jobs, without the menus. The options dialog must return every field
 * it was given, and a broken settings file must give the defaults. The option limits must keep
 * every cut well formed, and the keyed bitmap copy must skip one colour and clip at the target's
 * edge.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using static JigSawedME_2.Tests.Helpers;

namespace JigSawedME_2.Tests
{
	/// <summary>The rules the jobs rest on: options, settings, cutting and drawing.</summary>
	public class RuleTests
	{
		[Fact]
		public void TheOptionsDialogHandsBackEveryFieldItWasGiven()
		{
			PuzzleOptions given = new PuzzleOptions();
			given.TargetPieces = 120;
			given.BackgroundColor = Color.FromArgb(10, 20, 30);
			given.HookingRadius = 9;
			given.PlaySounds = true;
			given.PuzzlePercentage = 60;
			given.TimePuzzle = true;
			given.PreviewOn = true;

			using (OptionsForm dialog = new OptionsForm())
			{
				dialog.SetOptions(given);
				// GetOptions returns a new object, so this relies on PuzzleOptions comparing field
				// by field.
				Assert.Equal(given, dialog.GetOptions());
			}
		}

		[Fact]
		public void AnUnreadableSettingsFileFallsBackToTheDefaults()
		{
			string config = NewFolder();
			File.WriteAllText(config + "\\JigsawedMEsettings.xml", "<not a settings file");

			using (AppForm form = NewForm(config))
			{
				Assert.Equal(Color.Black, form.BackColor);
				Assert.Equal(50, Get<PuzzleOptions>(form, "m_PuzzleOptions").TargetPieces);
			}
		}

		[Theory]
		[InlineData(360, 640)]
		[InlineData(800, 400)]
		public void TheOptionsRangesKeepEveryCutInsideThePicture(int width, int height)
		{
			string picture = MakeImage(width, height);
			using (AppForm form = NewForm())
			using (OptionsForm dialog = new OptionsForm())
			{
				// The smallest window combined with the smallest percentage gives the smallest
				// picture, which is the hardest case for cell size.
				form.Size = form.MinimumSize;
				NumericUpDown pieces = Get<NumericUpDown>(dialog, "numTargetPieces");
				foreach (decimal target in new[] { pieces.Minimum, pieces.Maximum })
				{
					PuzzleOptions options = Get<PuzzleOptions>(form, "m_PuzzleOptions");
					options.TargetPieces = (int) target;
					options.PuzzlePercentage = (int) Get<NumericUpDown>(dialog, "numPuzzlePercentage").Minimum;
					Puzzle puzzle = new Puzzle(form, form.ClientRectangle, options);
					Call(puzzle, "CreateAndSizeBitmap", picture);
					Bitmap image = Get<Bitmap>(puzzle, "m_bmpImage");

					// The tabs are random, so each setting is cut many times.
					for (int i = 0; i < 10; i++)
					{
						int[,] map = new int[image.Width, image.Height];
						// The cut writes a group number into each pixel of map and returns how
						// many groups it made. The numbers must run from 0 to count-1 with none
						// skipped.
						int count = (int) Call(puzzle, "PopulateGroupMapFullyInterlocking", map);
						Assert.InRange(count, 1, (int) target);
						Assert.Equal(Enumerable.Range(0, count), map.Cast<int>().Distinct().OrderBy(g => g));

						// A tab's bulge has no height in a cell under 13 pixels: the cut then
						// divides zero by zero, and on x86-64 writes outside its map.
						int rows = Enumerable.Range(0, image.Height).Select(y => map[0, y]).Distinct().Count();
						// Distinct groups down the first column count the rows, so height / rows
						// is the cell height; for example, 300 / 20 = 15 passes.
						Assert.True(image.Height / rows >= 13, image.Height / rows + " pixel high cells");
					}
				}
			}
		}

		[Fact]
		public void DrawingSkipsTheKeyColourAndStopsAtTheEdge()
		{
			using (Bitmap piece = new Bitmap(4, 4))
			using (Bitmap screen = new Bitmap(6, 6))
			{
				using (Graphics g = Graphics.FromImage(piece))
					g.Clear(Color.Red);
				piece.SetPixel(0, 0, Color.Fuchsia);
				using (Graphics g = Graphics.FromImage(screen))
					g.Clear(Color.White);

				// Placed at (4,4) on a 6×6 target, only the piece's top-left 2×2 lands. Its (0,0)
				// is the key colour, so (4,4) stays white while (5,5) turns red, and nothing
				// appears at (0,0) or (3,5).
				Utils.DrawBitmapToBitmap(piece, screen, 4, 4, Color.Fuchsia);

				Assert.Equal(Color.White.ToArgb(), screen.GetPixel(4, 4).ToArgb());
				Assert.Equal(Color.Red.ToArgb(), screen.GetPixel(5, 5).ToArgb());
				Assert.Equal(Color.White.ToArgb(), screen.GetPixel(0, 0).ToArgb());
				Assert.Equal(Color.White.ToArgb(), screen.GetPixel(3, 5).ToArgb());
			}
		}
	}
}
