/*
 * Holds the puzzle's program settings as one serializable struct of plain public fields, with no
 * logic or checks of its own.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.Serialization.Formatters.Soap;
using System.Windows.Forms;

namespace JigSawedME_2
{
	#region Options for Program
	[Serializable]
	public struct PuzzleOptions
	{
		public int TargetPieces;
		public Color BackgroundColor;
		public int HookingRadius;
		public bool PlaySounds;
		public int PuzzlePercentage;
		public bool TimePuzzle;
		public bool PreviewOn;
	}
	#endregion
}
