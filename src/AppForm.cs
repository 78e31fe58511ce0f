/*
 * Hosts the jigsaw game window. It loads or creates PuzzleOptions, builds a Puzzle from an image
 * or restores one from a saved binary file, and forwards mouse, resize and paint events to that
 * puzzle. m_Puzzle is null while no puzzle is loaded. The Shuffle, Restart, Save and Close menu
 * items are enabled together after a successful load and disabled together by ClosePuzzle. Options
 * persist as SOAP XML in the user's application-data folder and are reapplied to the form and any
 * loaded puzzle whenever the Options dialog is accepted.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Net;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Soap;

namespace JigSawedME_2
{
	public class AppForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem menuOpen;
		private System.Windows.Forms.MenuItem menuSeparator;
		private System.Windows.Forms.MenuItem menuExit;
		private System.Windows.Forms.MenuItem menuFile;
		private System.Windows.Forms.MenuItem menuItemOpenImage;
		private System.Windows.Forms.MenuItem menuItemOpenPuzzle;
		private System.Windows.Forms.OpenFileDialog OpenFileDlgImage;
		private System.Windows.Forms.OpenFileDialog OpenFileDlgPuzzle;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.MenuItem menuItemClose;
		private System.Windows.Forms.SaveFileDialog SaveFileDlgPuzzle;
		private System.Windows.Forms.MenuItem menuItemSave;
		private System.Windows.Forms.MenuItem menuOptions;
		private OptionsForm m_frmOptionsForm;
		private System.Windows.Forms.MenuItem menuRestart;
		private System.Windows.Forms.MenuItem menuHelp;
		private System.Windows.Forms.MenuItem menuCheckVersion;
		private string strOptionsFile;
		private System.Windows.Forms.MenuItem menuAbout;
		private System.Windows.Forms.MenuItem menuShuffle;
		private Puzzle m_Puzzle;
		private PuzzleOptions m_PuzzleOptions;

		public AppForm()
		{
			InitializeComponent();

			// Order matters here: strOptionsFile must be set before LoadPuzzleOptions reads it,
			// and m_PuzzleOptions must exist before BackColor is taken from it. That assignment
			// replaces the WhiteSmoke colour set by InitializeComponent.
			strOptionsFile = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)
				+ "\\JigsawedMEsettings.xml"; 

			LoadPuzzleOptions();

			BackColor = m_PuzzleOptions.BackgroundColor;
		}

		private void AppForm_Load(object sender, System.EventArgs e)
		{
			
		}

		/// <summary>
		/// Returns the form to the no-puzzle state: it disposes the puzzle, invalidates so
		/// OnPaintBackground fills the empty area again, disables the puzzle-only menu items and
		/// lowers MinimumSize from the designer's 640x480 to 100x100. It also works when m_Puzzle
		/// is already null, which the failure paths rely on.
		/// </summary>
		private void ClosePuzzle()
		{
			if (m_Puzzle != null)
			{
				m_Puzzle.Dispose();
				m_Puzzle = null;
			}

			Invalidate (ClientRectangle);

			menuShuffle.Enabled  =false;
			menuRestart.Enabled = false;
			menuItemSave.Enabled = false;
			menuItemClose.Enabled = false;
			MinimumSize = new Size (100, 100);
		}

		private void CreatePuzzle (string strFileName)
		{
			if (m_Puzzle != null)
			{
				// The field is not cleared here because the next statement overwrites it.
				m_Puzzle.Dispose();
			}

			m_Puzzle = new Puzzle(this, ClientRectangle, m_PuzzleOptions);

			// The new puzzle is sized to the current client area and uses the current options. If
			// CreateNewPuzzleFromImage returns false, ClosePuzzle disposes this new instance, so
			// after a failed image m_Puzzle is null and the menu items are off.
			if (m_Puzzle.CreateNewPuzzleFromImage (strFileName) == true)
			{
				EnablePuzzleLoadedMenuItems();
			}
			else
			{
				ClosePuzzle();
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}

				// The puzzle is released along with the designer components. Nulling the field
				// makes the null checks in the paint and mouse handlers skip it afterwards.
				if (m_Puzzle != null)
				{
					m_Puzzle.Dispose();
				}

				m_Puzzle = null;
			}
			base.Dispose( disposing );
		}

		private void EnablePuzzleLoadedMenuItems()
		{
			menuShuffle.Enabled  = true;
			menuRestart.Enabled = true;
			menuItemSave.Enabled = true;
			menuItemClose.Enabled = true;
		}

		private void formEvent_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// The mouse handlers do nothing while no puzzle is loaded; otherwise the puzzle
			// receives the form's event arguments unchanged, in client coordinates.
			if (m_Puzzle != null)
			{
				m_Puzzle.OnMouseDown (e);
			}
		}

		private void formEvent_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (m_Puzzle != null)
			{
				m_Puzzle.OnMouseMove (e);
			}
		}

		private void formEvent_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (m_Puzzle != null)
			{
				m_Puzzle.OnMouseUp (e);
			}
		}

		private void formEvent_Resize(object sender, System.EventArgs e)
		{
			// A minimized window's client area is empty, so the resize is skipped and the puzzle
			// keeps the layout it last had.
			if (m_Puzzle != null && WindowState != FormWindowState.Minimized)
			{
				m_Puzzle.Resize (ClientRectangle);
			}
		}

		private void HandleOpenImage()
		{
			if (OpenFileDlgImage.ShowDialog() == DialogResult.OK)
			{
				CreatePuzzle (OpenFileDlgImage.FileName);
			}
		}

		private void HandleOpenPuzzle()
		{
			if (OpenFileDlgPuzzle.ShowDialog() == DialogResult.OK)
			{
				Stream oSource = new FileStream (OpenFileDlgPuzzle.FileName, FileMode.Open);
				try
				{
					BinaryFormatter objFormatter = new BinaryFormatter();
					// Every type named in the stream goes through SavedPuzzleBinder. An unlisted
					// type raises SerializationException, which lands in the catch below, and its
					// message is shown to the user.
					objFormatter.Binder = new SavedPuzzleBinder();
					// The previous puzzle is disposed before the file is parsed, so a failed load
					// cannot return to it. ClosePuzzle then leaves the form empty, and finally
					// closes the stream on both paths.
					if (m_Puzzle != null)
					{
						m_Puzzle.Dispose();
					}

					m_Puzzle = (Puzzle) objFormatter.Deserialize (oSource);
					// The deserialized puzzle is given this form, the current client area and the
					// current options before the menu items are enabled.
					m_Puzzle.ResetupAfterDeserialize (this, ClientRectangle, m_PuzzleOptions);
					EnablePuzzleLoadedMenuItems();
				}
				catch (Exception eSer)
				{
					ClosePuzzle();

					Console.WriteLine ("Failed to deserialize. Reason: " + eSer.Message);
					MessageBox.Show ("Unable to Open Selected Puzzle File. " + eSer.Message);
				}
				finally
				{
					oSource.Close();
				}
			}
		}

		/// <summary>
		/// A saved puzzle holds only these types, so a file that names any other is refused
		/// before that type is created.
		/// </summary>
		private class SavedPuzzleBinder : SerializationBinder
		{
			private static readonly Type[] s_SavedTypes = { typeof(Puzzle), typeof(Group),
				typeof(System.Collections.ArrayList), typeof(Bitmap), typeof(Rectangle), typeof(Color) };

			/// <summary>
			/// Matching compares the full type name only and ignores strAssemblyName. For example,
			/// "System.Drawing.Bitmap" returns typeof(Bitmap), while any name not equal to one of
			/// the listed FullName values throws.
			/// </summary>
			public override Type BindToType(string strAssemblyName, string strTypeName)
			{
				foreach (Type type in s_SavedTypes)
				{
					if (type.FullName == strTypeName)
						return type;
				}

				throw new SerializationException ("A saved puzzle does not hold " + strTypeName);
			}
		}

		private void HandleSavePuzzle()
		{
			if (SaveFileDlgPuzzle.ShowDialog() == DialogResult.OK)
			{
				Stream oDest = File.Open (SaveFileDlgPuzzle.FileName, FileMode.Create);
				BinaryFormatter objFormatter = new BinaryFormatter();
				// Serializes the whole Puzzle graph. If the written data names a type missing from
				// SavedPuzzleBinder.s_SavedTypes, HandleOpenPuzzle refuses the file, so a new
				// field type needs adding there too.
				objFormatter.Serialize (oDest, m_Puzzle);
				oDest.Close();
			}
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AppForm));
			this.mainMenu1 = new System.Windows.Forms.MainMenu(this.components);
			this.menuFile = new System.Windows.Forms.MenuItem();
			this.menuOpen = new System.Windows.Forms.MenuItem();
			this.menuItemOpenImage = new System.Windows.Forms.MenuItem();
			this.menuItemOpenPuzzle = new System.Windows.Forms.MenuItem();
			this.menuItemClose = new System.Windows.Forms.MenuItem();
			this.menuItemSave = new System.Windows.Forms.MenuItem();
			this.menuShuffle = new System.Windows.Forms.MenuItem();
			this.menuRestart = new System.Windows.Forms.MenuItem();
			this.menuOptions = new System.Windows.Forms.MenuItem();
			this.menuSeparator = new System.Windows.Forms.MenuItem();
			this.menuExit = new System.Windows.Forms.MenuItem();
			this.menuHelp = new System.Windows.Forms.MenuItem();
			this.menuCheckVersion = new System.Windows.Forms.MenuItem();
			this.menuAbout = new System.Windows.Forms.MenuItem();
			this.OpenFileDlgImage = new System.Windows.Forms.OpenFileDialog();
			this.OpenFileDlgPuzzle = new System.Windows.Forms.OpenFileDialog();
			this.SaveFileDlgPuzzle = new System.Windows.Forms.SaveFileDialog();
			this.SuspendLayout();
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.menuFile,
																					  this.menuHelp});
			// 
			// menuFile
			// 
			this.menuFile.Index = 0;
			this.menuFile.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					 this.menuOpen,
																					 this.menuItemClose,
																					 this.menuItemSave,
																					 this.menuShuffle,
																					 this.menuRestart,
																					 this.menuOptions,
																					 this.menuSeparator,
																					 this.menuExit});
			this.menuFile.Text = "&Puzzle";
			this.menuFile.Click += new System.EventHandler(this.menuFile_Click);
			// 
			// menuOpen
			// 
			this.menuOpen.Index = 0;
			this.menuOpen.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					 this.menuItemOpenImage,
																					 this.menuItemOpenPuzzle});
			this.menuOpen.Text = "&Open";
			this.menuOpen.Click += new System.EventHandler(this.menuOpen_Click);
			// 
			// menuItemOpenImage
			// 
			this.menuItemOpenImage.Index = 0;
			this.menuItemOpenImage.Text = "Image";
			this.menuItemOpenImage.Click += new System.EventHandler(this.menuItemOpenImage_Click);
			// 
			// menuItemOpenPuzzle
			// 
			this.menuItemOpenPuzzle.Index = 1;
			this.menuItemOpenPuzzle.Text = "Puzzle";
			this.menuItemOpenPuzzle.Click += new System.EventHandler(this.menuItemOpenPuzzle_Click);
			// 
			// menuItemClose
			// 
			this.menuItemClose.Enabled = false;
			this.menuItemClose.Index = 1;
			this.menuItemClose.Text = "&Close";
			this.menuItemClose.Click += new System.EventHandler(this.menuItemClose_Click);
			// 
			// menuItemSave
			// 
			this.menuItemSave.Enabled = false;
			this.menuItemSave.Index = 2;
			this.menuItemSave.Text = "&Save";
			this.menuItemSave.Click += new System.EventHandler(this.menuItemSave_Click);
			// 
			// menuShuffle
			// 
			this.menuShuffle.Enabled = false;
			this.menuShuffle.Index = 3;
			this.menuShuffle.Text = "S&huffle";
			this.menuShuffle.Click += new System.EventHandler(this.menuShuffle_Click);
			// 
			// menuRestart
			// 
			this.menuRestart.Enabled = false;
			this.menuRestart.Index = 4;
			this.menuRestart.Text = "&Restart";
			this.menuRestart.Click += new System.EventHandler(this.menuRestart_Click);
			// 
			// menuOptions
			// 
			this.menuOptions.Index = 5;
			this.menuOptions.Text = "&Options";
			this.menuOptions.Click += new System.EventHandler(this.menuOptions_Click);
			// 
			// menuSeparator
			// 
			this.menuSeparator.Index = 6;
			this.menuSeparator.Text = "-";
			// 
			// menuExit
			// 
			this.menuExit.Index = 7;
			this.menuExit.Text = "E&xit";
			this.menuExit.Click += new System.EventHandler(this.menuExit_Click);
			// 
			// menuHelp
			// 
			this.menuHelp.Index = 1;
			this.menuHelp.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					 this.menuCheckVersion,
																					 this.menuAbout});
			this.menuHelp.Text = "&Help";
			// 
			// menuCheckVersion
			// 
			this.menuCheckVersion.Index = 0;
			this.menuCheckVersion.Text = "Check for New Version";
			this.menuCheckVersion.Click += new System.EventHandler(this.menuCheckVersion_Click);
			// 
			// menuAbout
			// 
			this.menuAbout.Index = 1;
			this.menuAbout.Text = "&About JigSawedME 2.5";
			this.menuAbout.Click += new System.EventHandler(this.menuAbout_Click);
			// 
			// OpenFileDlgImage
			// 
			this.OpenFileDlgImage.Filter = "Image Files|*.bmp;*.jpg;*.png";
			this.OpenFileDlgImage.Title = "Open Image File";
			// 
			// OpenFileDlgPuzzle
			// 
			this.OpenFileDlgPuzzle.DefaultExt = "jm2";
			this.OpenFileDlgPuzzle.Filter = "JigSawedME 2 Saved Puzzle Files (*.JM2)|*.JM2";
			// 
			// SaveFileDlgPuzzle
			// 
			this.SaveFileDlgPuzzle.DefaultExt = "JM2";
			this.SaveFileDlgPuzzle.Filter = "JigSawedME 2 Saved Puzzle Files (*.JM2)|*.JM2";
			// 
			// AppForm
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
			this.BackColor = System.Drawing.Color.WhiteSmoke;
			this.ClientSize = new System.Drawing.Size(784, 541);
			this.DoubleBuffered = true;
			this.ForeColor = System.Drawing.SystemColors.ControlText;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Menu = this.mainMenu1;
			this.MinimumSize = new System.Drawing.Size(640, 480);
			this.Name = "AppForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "JigSawedME 2.5";
			this.Load += new System.EventHandler(this.AppForm_Load);
			this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.formEvent_MouseDown);
			this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.formEvent_MouseMove);
			this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.formEvent_MouseUp);
			this.Resize += new System.EventHandler(this.formEvent_Resize);
			this.ResumeLayout(false);

		}

		private void LoadPuzzleOptions()
		{
			// Falls back to SetDefaultPuzzleOptions when the settings file is absent or when SOAP
			// deserialization throws for any reason. The stream is closed in finally either way.
			if (File.Exists (strOptionsFile))
			{			
				Stream oSource = new FileStream (strOptionsFile, FileMode.Open);

				try
				{
					SoapFormatter objFormatter = new SoapFormatter();
					m_PuzzleOptions = (PuzzleOptions) objFormatter.Deserialize (oSource);
				}
				catch
				{
					SetDefaultPuzzleOptions();
				}
				finally
				{
					oSource.Close();
				}
			}
			else
			{
				SetDefaultPuzzleOptions();
			}
		}

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			Application.Run(new AppForm());
		}

		private void menuAbout_Click(object sender, System.EventArgs e)
		{
			// Shown modally with this form as owner, which the dialog's CenterParent start
			// position uses to centre itself over the game window.
			AboutForm frmAbout = new AboutForm();
			frmAbout.ShowDialog (this);
		}

		private void menuCheckVersion_Click(object sender, System.EventArgs e)
		{
			try
			{
				bool boolNewer;

				string strCheckVersionUrl = "http://www.puzzlesite.example/version.txt";

				StreamReader objStream = new StreamReader 
					    (WebRequest.Create (strCheckVersionUrl).GetResponse().GetResponseStream() );
				string strVersinfo = objStream.ReadToEnd();
				objStream.Close();
            
				// Both the downloaded text and Application.ProductVersion are split on dots and
				// spaces, and their first three parts are parsed as integers. Fewer than three
				// parts, a non-numeric part or a network error all end in the catch below.
				char[] delimitors = {'.',' '};
				string[] versionPieces = strVersinfo.Split (delimitors);

				Int32Converter converter = new Int32Converter();
				int intAvailableVersionMajor = (int) converter.ConvertFromString(versionPieces[0]);
				int intAvailableVersionMinor = (int) converter.ConvertFromString(versionPieces[1]);
				int intAvailableVersionPatch = (int) converter.ConvertFromString(versionPieces[2]);

				string[] strRunningVersion = Application.ProductVersion.Split (delimitors);
				int intRunningVersionMajor = (int) converter.ConvertFromString(strRunningVersion[0]);
				int intRunningVersionMinor = (int) converter.ConvertFromString(strRunningVersion[1]);
				int intRunningVersionPatch = (int) converter.ConvertFromString(strRunningVersion[2]);

				// Compares major, then minor, then patch, and stops at the first difference.
				// Because the comparison is numeric, running 1.4.2 against an available 1.10.0
				// counts as newer (4 < 10), and equal versions report up to date.
				if (intRunningVersionMajor < intAvailableVersionMajor)
				{
					boolNewer = true;
				}
				else if (intRunningVersionMajor > intAvailableVersionMajor)
				{
					boolNewer = false;
				}
				else
				{
					if (intRunningVersionMinor < intAvailableVersionMinor)
					{
						boolNewer = true;
					}
					else if (intRunningVersionMinor > intAvailableVersionMinor)
					{
						boolNewer = false;
					}
					else
					{
						if (intRunningVersionPatch < intAvailableVersionPatch)
						{
							boolNewer = true;
						}
						else
						{
							boolNewer = false;
						}
					}
				}

				if (boolNewer)
				{
					MessageBox.Show ("There is a New Version of JigSawedME avaliable at http://www.puzzlesite.example");
				}
				else
				{
					MessageBox.Show ("Your version of JigSawedME is upto date.");
				}
			}
			catch {
				MessageBox.Show ("Error getting version info from website.");
			}
		}

		private void menuExit_Click(object sender, System.EventArgs e)
		{
			Dispose();
		}

		private void menuFile_Click(object sender, System.EventArgs e)
		{
		
		}

		private void menuItemClose_Click(object sender, System.EventArgs e)
		{
			ClosePuzzle();
		}

		private void menuItemOpenImage_Click(object sender, System.EventArgs e)
		{
			HandleOpenImage();
		}

		private void menuItemOpenPuzzle_Click(object sender, System.EventArgs e)
		{
			HandleOpenPuzzle();
		}

		private void menuItemSave_Click(object sender, System.EventArgs e)
		{
			HandleSavePuzzle();
		}

		private void menuOpen_Click(object sender, System.EventArgs e)
		{
		
		}

		private void menuOptions_Click(object sender, System.EventArgs e)
		{
			// The dialog is seeded with the current options. Only on OK are the returned options
			// stored, applied to the background and any loaded puzzle, repainted and written to
			// the settings file; on cancel m_PuzzleOptions is left as it was.
			m_frmOptionsForm = new OptionsForm();
			m_frmOptionsForm.SetOptions (m_PuzzleOptions);

			if (m_frmOptionsForm.ShowDialog (this) == DialogResult.OK)
			{
				m_PuzzleOptions = m_frmOptionsForm.GetOptions();
				BackColor = m_PuzzleOptions.BackgroundColor;

				if (m_Puzzle != null)
				{
					m_Puzzle.SetPuzzleOptions (m_PuzzleOptions);
				}

				Invalidate (ClientRectangle);
				SavePuzzleOptions();
			}

			m_frmOptionsForm = null;
		}

		private void menuRestart_Click(object sender, System.EventArgs e)
		{
			RestartPuzzle();
		}

		private void menuSave_Click(object sender, System.EventArgs e)
		{
		
		}

		private void menuShuffle_Click(object sender, System.EventArgs e)
		{
			// This item is enabled only by EnablePuzzleLoadedMenuItems and disabled by
			// ClosePuzzle, so while it can be clicked m_Puzzle is set; the same holds for Restart
			// and Save.
			m_Puzzle.Scramble();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			if (m_Puzzle != null)
			{
				// Draw the puzzle if there is one
				m_Puzzle.Draw (e.Graphics, e.ClipRectangle);
			}
		}

		protected override void OnPaintBackground(PaintEventArgs pevent)
		{
			// With a puzzle loaded, no background fill happens before OnPaint calls Puzzle.Draw,
			// so the form shows only what Draw paints. With no puzzle, BackColor fills the area as
			// usual.
			if (m_Puzzle == null)
			{
				base.OnPaintBackground (pevent);
			}
		}

		private void RestartPuzzle()
		{
			m_Puzzle.RestartPuzzle();
		}

		private void SavePuzzleOptions()
		{
			// FileMode.Create replaces any existing settings file. A SerializationException is
			// logged to the console and rethrown to the caller, and finally closes the stream in
			// both cases.
			Stream oDest = new FileStream (strOptionsFile, FileMode.Create);

			try
			{	
				SoapFormatter objFormatter = new SoapFormatter();
				objFormatter.Serialize (oDest, m_PuzzleOptions);
			}
			catch (SerializationException eSer)
			{
				Console.WriteLine ("Failed to Serialize. Reason: " + eSer.Message);
				throw;
			}
			finally
			{
				oDest.Close();
			}
		}

		private void SetDefaultPuzzleOptions()
		{
			// Builds a new options object holding the built-in defaults rather than editing the
			// old one. These values reach disk only if the Options dialog is later accepted.
			m_PuzzleOptions = new PuzzleOptions();
			m_PuzzleOptions.TargetPieces = 50;
			m_PuzzleOptions.BackgroundColor = Color.Black;
			m_PuzzleOptions.HookingRadius = 6;
			m_PuzzleOptions.PlaySounds = true;
			m_PuzzleOptions.PuzzlePercentage = 85;
			m_PuzzleOptions.PreviewOn = true;
		}
	}
}
