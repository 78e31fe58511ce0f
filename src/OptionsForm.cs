/*
 * Lets the user edit puzzle options in a fixed-size modal dialog. The caller copies a
 * PuzzleOptions into the controls with SetOptions, shows the dialog, and on OK reads a new
 * PuzzleOptions back with GetOptions. OK and Cancel only set the DialogResult, so reading the
 * values is up to the caller. The background colour lives in the panel's BackColor, which the
 * Change button edits through a ColorDialog.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace JigSawedME_2
{
	/// <summary>
	/// Edits a copy of the PuzzleOptions. The ranges keep every value inside what the puzzle can
	/// cut: ten pieces give at least one row and one column, and at most 150 pieces at 50% leave
	/// cells of 13 pixels or more, which the tab shapes need, for pictures from 9:16 to 2:1 in the
	/// smallest window. An image is never enlarged, so the size stops at 100%.
	/// </summary>
	public class OptionsForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Stays null unless designer components are added to it, which is why Dispose checks it
		/// first.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.Label lblTargetPieces;
		private System.Windows.Forms.NumericUpDown numTargetPieces;
		private System.Windows.Forms.Label lblPuzzlePercentage;
		private System.Windows.Forms.NumericUpDown numPuzzlePercentage;
		private System.Windows.Forms.Label lblHookingRadius;
		private System.Windows.Forms.NumericUpDown numHookingRadius;
		private System.Windows.Forms.Label lblBackgroundColor;
		/// <summary>
		/// Its BackColor is the only place the chosen background colour is held, and GetOptions
		/// reads it from there.
		/// </summary>
		private System.Windows.Forms.Panel panelBackgroundColor;
		private System.Windows.Forms.Button buttonBackgroundColor;
		private System.Windows.Forms.CheckBox chkPlaySounds;
		private System.Windows.Forms.CheckBox chkTimePuzzle;
		private System.Windows.Forms.CheckBox chkPreviewOn;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.ColorDialog dlgBackgroundColor;

		public OptionsForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		private void buttonBackgroundColor_Click(object sender, System.EventArgs e)
		{
			// Seeding the dialog with the panel's colour makes it open on the current choice
			// rather than on whatever it last returned.
			dlgBackgroundColor.Color = panelBackgroundColor.BackColor;

			// On Cancel the panel is left as it was, so the earlier colour stays.
			if (dlgBackgroundColor.ShowDialog (this) == DialogResult.OK)
			{
				panelBackgroundColor.BackColor = dlgBackgroundColor.Color;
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
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Builds a new object on each call, so the caller never shares one with the dialog. The
		/// casts lose nothing because the controls hold whole numbers within 10–150 pieces, 50–100
		/// percent (the default Maximum) and 1–30 pixels.
		/// </summary>
		public PuzzleOptions GetOptions()
		{
			PuzzleOptions options = new PuzzleOptions();
			options.TargetPieces = (int) numTargetPieces.Value;
			options.BackgroundColor = panelBackgroundColor.BackColor;
			options.HookingRadius = (int) numHookingRadius.Value;
			options.PlaySounds = chkPlaySounds.Checked;
			options.PuzzlePercentage = (int) numPuzzlePercentage.Value;
			options.TimePuzzle = chkTimePuzzle.Checked;
			options.PreviewOn = chkPreviewOn.Checked;
			return options;
		}

		/// <summary>
		/// NumericUpDown.Value throws ArgumentOutOfRangeException outside Minimum..Maximum, so
		/// options must already lie within the control ranges; for example, TargetPieces of 5 fails
		/// here.
		/// </summary>
		public void SetOptions(PuzzleOptions options)
		{
			numTargetPieces.Value = options.TargetPieces;
			panelBackgroundColor.BackColor = options.BackgroundColor;
			numHookingRadius.Value = options.HookingRadius;
			chkPlaySounds.Checked = options.PlaySounds;
			numPuzzlePercentage.Value = options.PuzzlePercentage;
			chkTimePuzzle.Checked = options.TimePuzzle;
			chkPreviewOn.Checked = options.PreviewOn;
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.lblTargetPieces = new System.Windows.Forms.Label();
			this.numTargetPieces = new System.Windows.Forms.NumericUpDown();
			this.lblPuzzlePercentage = new System.Windows.Forms.Label();
			this.numPuzzlePercentage = new System.Windows.Forms.NumericUpDown();
			this.lblHookingRadius = new System.Windows.Forms.Label();
			this.numHookingRadius = new System.Windows.Forms.NumericUpDown();
			this.lblBackgroundColor = new System.Windows.Forms.Label();
			this.panelBackgroundColor = new System.Windows.Forms.Panel();
			this.buttonBackgroundColor = new System.Windows.Forms.Button();
			this.chkPlaySounds = new System.Windows.Forms.CheckBox();
			this.chkTimePuzzle = new System.Windows.Forms.CheckBox();
			this.chkPreviewOn = new System.Windows.Forms.CheckBox();
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.dlgBackgroundColor = new System.Windows.Forms.ColorDialog();
			((System.ComponentModel.ISupportInitialize)(this.numTargetPieces)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.numPuzzlePercentage)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.numHookingRadius)).BeginInit();
			this.SuspendLayout();
			// 
			// lblTargetPieces
			// 
			this.lblTargetPieces.Location = new System.Drawing.Point(8, 12);
			this.lblTargetPieces.Name = "lblTargetPieces";
			this.lblTargetPieces.Size = new System.Drawing.Size(160, 20);
			this.lblTargetPieces.TabIndex = 0;
			this.lblTargetPieces.Text = "Number of pieces:";
			// 
			// numTargetPieces
			// 
			this.numTargetPieces.Location = new System.Drawing.Point(176, 10);
			this.numTargetPieces.Maximum = new decimal(new int[] {150, 0, 0, 0});
			this.numTargetPieces.Minimum = new decimal(new int[] {10, 0, 0, 0});
			this.numTargetPieces.Name = "numTargetPieces";
			this.numTargetPieces.Size = new System.Drawing.Size(72, 20);
			this.numTargetPieces.TabIndex = 1;
			this.numTargetPieces.Value = new decimal(new int[] {50, 0, 0, 0});
			// 
			// lblPuzzlePercentage
			// 
			this.lblPuzzlePercentage.Location = new System.Drawing.Point(8, 42);
			this.lblPuzzlePercentage.Name = "lblPuzzlePercentage";
			this.lblPuzzlePercentage.Size = new System.Drawing.Size(160, 20);
			this.lblPuzzlePercentage.TabIndex = 2;
			this.lblPuzzlePercentage.Text = "Puzzle size (% of window):";
			// 
			// numPuzzlePercentage
			// 
			this.numPuzzlePercentage.Location = new System.Drawing.Point(176, 40);
			this.numPuzzlePercentage.Minimum = new decimal(new int[] {50, 0, 0, 0});
			this.numPuzzlePercentage.Name = "numPuzzlePercentage";
			this.numPuzzlePercentage.Size = new System.Drawing.Size(72, 20);
			this.numPuzzlePercentage.TabIndex = 3;
			this.numPuzzlePercentage.Value = new decimal(new int[] {85, 0, 0, 0});
			// 
			// lblHookingRadius
			// 
			this.lblHookingRadius.Location = new System.Drawing.Point(8, 72);
			this.lblHookingRadius.Name = "lblHookingRadius";
			this.lblHookingRadius.Size = new System.Drawing.Size(160, 20);
			this.lblHookingRadius.TabIndex = 4;
			this.lblHookingRadius.Text = "Hooking radius (pixels):";
			// 
			// numHookingRadius
			// 
			this.numHookingRadius.Location = new System.Drawing.Point(176, 70);
			this.numHookingRadius.Maximum = new decimal(new int[] {30, 0, 0, 0});
			this.numHookingRadius.Minimum = new decimal(new int[] {1, 0, 0, 0});
			this.numHookingRadius.Name = "numHookingRadius";
			this.numHookingRadius.Size = new System.Drawing.Size(72, 20);
			this.numHookingRadius.TabIndex = 5;
			this.numHookingRadius.Value = new decimal(new int[] {6, 0, 0, 0});
			// 
			// lblBackgroundColor
			// 
			this.lblBackgroundColor.Location = new System.Drawing.Point(8, 104);
			this.lblBackgroundColor.Name = "lblBackgroundColor";
			this.lblBackgroundColor.Size = new System.Drawing.Size(120, 20);
			this.lblBackgroundColor.TabIndex = 6;
			this.lblBackgroundColor.Text = "Background color:";
			// 
			// panelBackgroundColor
			// 
			this.panelBackgroundColor.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.panelBackgroundColor.Location = new System.Drawing.Point(136, 102);
			this.panelBackgroundColor.Name = "panelBackgroundColor";
			this.panelBackgroundColor.Size = new System.Drawing.Size(32, 20);
			this.panelBackgroundColor.TabIndex = 7;
			// 
			// buttonBackgroundColor
			// 
			this.buttonBackgroundColor.Location = new System.Drawing.Point(176, 100);
			this.buttonBackgroundColor.Name = "buttonBackgroundColor";
			this.buttonBackgroundColor.Size = new System.Drawing.Size(72, 24);
			this.buttonBackgroundColor.TabIndex = 8;
			this.buttonBackgroundColor.Text = "Change...";
			this.buttonBackgroundColor.Click += new System.EventHandler(this.buttonBackgroundColor_Click);
			// 
			// chkPlaySounds
			// 
			this.chkPlaySounds.Location = new System.Drawing.Point(8, 134);
			this.chkPlaySounds.Name = "chkPlaySounds";
			this.chkPlaySounds.Size = new System.Drawing.Size(240, 20);
			this.chkPlaySounds.TabIndex = 9;
			this.chkPlaySounds.Text = "Play sound when pieces lock";
			// 
			// chkTimePuzzle
			// 
			this.chkTimePuzzle.Location = new System.Drawing.Point(8, 158);
			this.chkTimePuzzle.Name = "chkTimePuzzle";
			this.chkTimePuzzle.Size = new System.Drawing.Size(240, 20);
			this.chkTimePuzzle.TabIndex = 10;
			this.chkTimePuzzle.Text = "Time the puzzle";
			// 
			// chkPreviewOn
			// 
			this.chkPreviewOn.Location = new System.Drawing.Point(8, 182);
			this.chkPreviewOn.Name = "chkPreviewOn";
			this.chkPreviewOn.Size = new System.Drawing.Size(240, 20);
			this.chkPreviewOn.TabIndex = 11;
			this.chkPreviewOn.Text = "Show preview";
			// 
			// buttonOK
			// 
			this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonOK.Location = new System.Drawing.Point(92, 214);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(75, 24);
			this.buttonOK.TabIndex = 12;
			this.buttonOK.Text = "OK";
			// 
			// buttonCancel
			// 
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(173, 214);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(75, 24);
			this.buttonCancel.TabIndex = 13;
			this.buttonCancel.Text = "Cancel";
			// 
			// OptionsForm
			// 
			this.AcceptButton = this.buttonOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(258, 248);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.chkPreviewOn);
			this.Controls.Add(this.chkTimePuzzle);
			this.Controls.Add(this.chkPlaySounds);
			this.Controls.Add(this.buttonBackgroundColor);
			this.Controls.Add(this.panelBackgroundColor);
			this.Controls.Add(this.lblBackgroundColor);
			this.Controls.Add(this.numHookingRadius);
			this.Controls.Add(this.lblHookingRadius);
			this.Controls.Add(this.numPuzzlePercentage);
			this.Controls.Add(this.lblPuzzlePercentage);
			this.Controls.Add(this.numTargetPieces);
			this.Controls.Add(this.lblTargetPieces);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "OptionsForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Options";
			((System.ComponentModel.ISupportInitialize)(this.numTargetPieces)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.numPuzzlePercentage)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.numHookingRadius)).EndInit();
			this.ResumeLayout(false);

		}
	}
}
