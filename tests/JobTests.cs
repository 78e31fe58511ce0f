/*
 * Drives the main window from start to finish the way a user would. Each test makes a fresh
 * AppForm with its own settings folder and opens generated pictures or saved files through the
 * real file dialogs. It moves pieces with simulated mouse events and reads private state by
 * reflection to check the result. Message boxes are answered automatically and their texts
 * collected, and a null text means none appeared.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using Xunit;
using static JigSawedME_2.Tests.Helpers;

namespace JigSawedME_2.Tests
{
	/// <summary>One test for each job of the main window, through the menus and the mouse.</summary>
	public class JobTests
	{
		[Fact]
		public void StartOpensTheMenusInTheDefaultBackground()
		{
			using (AppForm form = NewForm())
			{
				Assert.Equal(new[] { "&Puzzle", "&Help" }, form.Menu.MenuItems.Cast<MenuItem>().Select(m => m.Text));
				// A new, empty settings folder gives the defaults, whose background is black.
				Assert.Equal(Color.Black, form.BackColor);
			}
		}

		[Fact]
		public void OpenImageCutsScramblesAndShowsThePreview()
		{
			using (AppForm form = NewForm())
			{
				Puzzle puzzle = OpenImage(form, MakeImage(400, 300));

				// 50 pieces of a 4:3 picture are 6 rows of 8.
				Assert.Equal(48, Groups(form).Count);
				// Scrambling must leave at least one group away from its solved spot; one is
				// enough, since a piece may land where it fits.
				Assert.Contains(Groups(form), g => g.GetLocationRectangle().Location != Base(g));
				Assert.True(Get<MenuItem>(form, "menuShuffle").Enabled);

				// Stacking every group in the bottom-right corner uncovers the top-left pixel,
				// which with the preview on shows the picture.
				foreach (Group g in Groups(form))
					g.MoveTo(form.ClientSize.Width - g.Width, form.ClientSize.Height - g.Height);
				puzzle.DrawToBackBuffer(form.ClientRectangle);
				// The picture's blue is 128 everywhere; the background has none.
				Assert.Equal(128, Get<Bitmap>(puzzle, "m_bmpBackBuffer").GetPixel(2, 2).B);
			}
		}

		[Fact]
		public void AFileThatIsNoImageShowsTheErrorAndLeavesNoPuzzle()
		{
			string path = Path.Combine(NewFolder(), "broken.png");
			File.WriteAllText(path, "not an image");
			using (AppForm form = NewForm())
			{
				// With a puzzle already open, the test can show that a failed load also drops the
				// existing one.
				TwoPieces(form);

				// MessageOf joins the text of every box shown during the call, so exactly this one
				// message must appear.
				Assert.Equal("Unknown Error Loading Selected Image File.", MessageOf(() => OpenImage(form, path)));
				Assert.Null(Get<Puzzle>(form, "m_Puzzle"));
				Assert.False(Get<MenuItem>(form, "menuShuffle").Enabled);
			}
		}

		[Fact]
		public void PiecesHookOnlyWithinTheHookingRadiusAndPlayTheirSoundWithoutError()
		{
			using (AppForm form = NewForm())
			{
				Group[] pieces = TwoPieces(form);
				Point fits = Base(pieces[1]);

				// The right piece's solved spot is the reference point. A drop 6 pixels off on one
				// axis stays apart, yet 5 on both axes (about 7.1 pixels in a straight line)
				// hooks, so the test expects a per-axis limit. A null message also shows that the
				// lock sound raised no error box.
				Assert.Null(MessageOf(() => Drag(form, pieces[1], new Point(fits.X + 6, fits.Y))));
				Assert.Equal(2, Groups(form).Count);

				Assert.Null(MessageOf(() => Drag(form, pieces[1], new Point(fits.X + 5, fits.Y + 5))));
				Assert.Single(Groups(form));

				// Both halves of the picture move as one piece.
				Drag(form, Groups(form)[0], new Point(300, 250));
				Bitmap shown = Get<Bitmap>(Get<Puzzle>(form, "m_Puzzle"), "m_bmpBackBuffer");
				// MakeImage sets red to x*255/300 and green to y*255/150. Picture point (75,75)
				// therefore gives 63 and 127, and (225,75) gives 191 and 127. Blue is 128
				// everywhere.
				Assert.Equal(Color.FromArgb(63, 127, 128), shown.GetPixel(300 + 75, 250 + 75));
				Assert.Equal(Color.FromArgb(191, 127, 128), shown.GetPixel(300 + 225, 250 + 75));
			}

			// The left piece, dropped against the left edge, lines up with its neighbour and stays inside the window.
			using (AppForm form = NewForm())
			{
				Group[] pieces = TwoPieces(form);
				// The right piece sits 5 pixels short of its solved X, at Y 20, so the left piece
				// dropped at the edge is within hooking range of it.
				Drag(form, pieces[1], new Point(Base(pieces[1]).X - 5, 20));
				Drag(form, pieces[0], new Point(0, 20));
				// The merged group keeps the left piece's drop point, so the right piece is the
				// one that shifts.
				Assert.Equal(new Point(0, 20), Groups(form).Single().GetLocationRectangle().Location);
			}
		}

		[Fact]
		public void TheLastHookReportsTheTimeWhenTimed()
		{
			using (AppForm form = NewForm())
			{
				SetOptions(form, o => { o.TimePuzzle = true; return o; });
				Group[] pieces = TwoPieces(form);

				// Dropping on the exact solved spot completes the two-piece puzzle. The pattern
				// allows only one-digit seconds, so the run must finish within ten.
				Assert.Matches("^You completed the Puzzle in 0 minute\\(s\\) and [0-9] seconds\\.$",
					MessageOf(() => Drag(form, pieces[1], Base(pieces[1]))));
			}
		}

		[Fact]
		public void ShuffleMovesRestartRecutsAndCloseDropsThePuzzle()
		{
			using (AppForm form = NewForm())
			{
				TwoPieces(form);
				Rectangle[] before = Groups(form).Select(g => g.GetLocationRectangle()).ToArray();

				Click(form, "menuShuffle");
				Assert.NotEqual(before, Groups(form).Select(g => g.GetLocationRectangle()));

				Group[] cut = Groups(form).ToArray();
				Click(form, "menuRestart");
				Assert.Equal(cut.Length, Groups(form).Count);
				// Restart must cut new groups of the same count that share none with the old cut,
				// rather than move the old ones.
				Assert.Empty(Groups(form).Intersect(cut));

				Click(form, "menuItemClose");
				Assert.Null(Get<Puzzle>(form, "m_Puzzle"));
				// Closing also disables Save, as there is nothing left to write.
				Assert.False(Get<MenuItem>(form, "menuItemSave").Enabled);
			}
		}

		[Fact]
		public void ASavedPuzzleOpensAsItWasAndTimesFromTheOpening()
		{
			string file = Path.Combine(NewFolder(), "saved.JM2");
			using (AppForm form = NewForm())
			{
				SetOptions(form, o => { o.TimePuzzle = true; return o; });
				TwoPieces(form);
				// Positions are captured before saving so the reopened groups can be compared one
				// by one in the same order.
				Rectangle[] saved = Groups(form).Select(g => g.GetLocationRectangle()).ToArray();
				ClickWithFile(form, "menuItemSave", "SaveFileDlgPuzzle", file);
				Click(form, "menuItemClose");

				ClickWithFile(form, "menuItemOpenPuzzle", "OpenFileDlgPuzzle", file);
				Assert.Equal(saved, Groups(form).Select(g => g.GetLocationRectangle()));
				Assert.True(Get<MenuItem>(form, "menuRestart").Enabled);

				Group right = Groups(form).OrderBy(g => Base(g).X).Last();
				// The pattern needs under ten seconds, and it holds because timing starts when the
				// file is opened, not when the first session began.
				Assert.Matches("^You completed the Puzzle in 0 minute\\(s\\) and [0-9] seconds\\.$",
					MessageOf(() => Drag(form, right, Base(right))));

				// A damaged file drops the open puzzle with its menu items.
				File.WriteAllText(file, "not a puzzle");
				// Only dismissal matters here, so the call returns; the message text is not
				// checked.
				MessageOf(() => ClickWithFile(form, "menuItemOpenPuzzle", "OpenFileDlgPuzzle", file));
				Assert.Null(Get<Puzzle>(form, "m_Puzzle"));
				Assert.False(Get<MenuItem>(form, "menuShuffle").Enabled);

				// A file holding a type that no puzzle holds is refused before that type is made.
				using (Stream other = File.Create(file))
					new BinaryFormatter().Serialize(other, new Probe());
				MessageOf(() => ClickWithFile(form, "menuItemOpenPuzzle", "OpenFileDlgPuzzle", file));
				// Made would be set by Probe's OnDeserialized callback had the formatter built
				// one.
				Assert.False(Probe.Made);
			}
		}

		/// <summary>
		/// Its OnDeserialized callback runs only when a formatter builds an instance, which turns
		/// the static Made flag into a record of that.
		/// </summary>
		[Serializable]
		class Probe
		{
			public static bool Made;

			[OnDeserialized]
			void Mark(StreamingContext context)
			{
				Made = true;
			}
		}

		[Fact]
		public void OptionsApplyAtOnceAndAreReadAtTheNextStartButCancelKeepsThem()
		{
			string config = NewFolder();
			using (AppForm form = NewForm(config))
			{
				SetOptions(form, o => { o.TargetPieces = 12; return o; });
				Puzzle puzzle = OpenImage(form, MakeImage(400, 300));
				foreach (Group g in Groups(form))
					g.MoveTo(form.ClientSize.Width - g.Width, form.ClientSize.Height - g.Height);

				// OK hands the options to the window and the open puzzle at once. With the preview
				// off and the pieces stacked away, the corner pixel must then show the Navy
				// background.
				WhileModal("OptionsForm", () => Click(form, "menuOptions"), dialog =>
				{
					Get<CheckBox>(dialog, "chkPreviewOn").Checked = false;
					Get<Panel>(dialog, "panelBackgroundColor").BackColor = Color.Navy;
					Get<NumericUpDown>(dialog, "numTargetPieces").Value = 20;
					Get<Button>(dialog, "buttonOK").PerformClick();
				});
				Assert.Equal(Color.Navy, form.BackColor);
				Assert.Equal(Color.Navy.ToArgb(), Get<Bitmap>(puzzle, "m_bmpBackBuffer").GetPixel(2, 2).ToArgb());

				WhileModal("OptionsForm", () => Click(form, "menuOptions"), dialog =>
				{
					Get<NumericUpDown>(dialog, "numTargetPieces").Value = 30;
					Get<Button>(dialog, "buttonCancel").PerformClick();
				});
				// Cancel leaves the open puzzle with 20 pieces even though the dialog showed 30.
				Assert.Equal(20, puzzle.GetPuzzleOptions().TargetPieces);
			}

			// A second window on the same folder must read back what OK saved, including the
			// preview setting.
			using (AppForm form = NewForm(config))
			{
				PuzzleOptions read = Get<PuzzleOptions>(form, "m_PuzzleOptions");
				Assert.Equal(Color.Navy.ToArgb(), form.BackColor.ToArgb());
				Assert.Equal(20, read.TargetPieces);
				Assert.False(read.PreviewOn);
			}
		}

		[Fact]
		public void ResizingPullsPiecesBackInside()
		{
			using (AppForm form = NewForm())
			{
				form.ClientSize = new Size(1000, 700);
				Group piece = TwoPieces(form)[1];
				// The piece's corner touches the bottom-right of 1000×700, so shrinking to 800×600
				// must move it by exactly 200 and 100 to keep it against the new edges.
				piece.MoveTo(1000 - piece.Width, 700 - piece.Height);

				form.ClientSize = new Size(800, 600);

				Assert.Equal(new Point(800 - piece.Width, 600 - piece.Height), piece.GetLocationRectangle().Location);
			}
		}

		[Fact]
		public void AboutShowsNameCompanyVersionAndCopyright()
		{
			using (AppForm form = NewForm())
			{
				string[] shown = null;
				bool closedByButton = false;
				WhileModal("AboutForm", () => Click(form, "menuAbout"), about =>
				{
					// Labels are read before closing, while the form still holds them.
					shown = new[] { "lblProductName", "lblAppCompanyName", "lblAppCurrentVersion", "lblAppCopyright" }
						.Select(name => Get<Label>(about, name).Text).ToArray();
					bool closing = false;
					about.FormClosing += delegate { closing = true; };
					Get<Button>(about, "buttonClose").PerformClick();
					// Read before the fallback: Dispose raises FormClosing too.
					closedByButton = closing;
					// Disposing is a fallback that ends the dialog if the button failed, so the
					// test cannot hang.
					if (!closing)
						about.Dispose();
				});
				Assert.Equal(new[] { "JigSawedME", "Pat Sample", "2.5.0", "2003 Pat Sample" }, shown);
				Assert.True(closedByButton);
			}
		}

		[Fact]
		public void ExitEndsTheProgram()
		{
			AppForm form = NewForm();
			using (Timer timer = new Timer())
			{
				// The tick comes only once Application.Run's message loop is going. Stopping the
				// timer first keeps a second tick from clicking Exit again.
				timer.Tick += delegate { timer.Stop(); Click(form, "menuExit"); };
				timer.Start();
				Application.Run(form);
			}
			// Exit must dispose the window, which is what lets Application.Run return.
			Assert.True(form.IsDisposed);
		}
	}
}
