using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Collections;
using System.IO;

namespace JigSawedME_2
{
	/// <summary>
	/// Only m_bmpImage and m_Groups are serialized. Every field marked NonSerialized comes back as
	/// its default and must be rebuilt by ResetupAfterDeserialize before the puzzle is drawn or
	/// used.
	/// </summary>
	[Serializable()]
	public class Puzzle
	{	
		[NonSerialized()]
		private bool			m_bIsScrambling;
		[NonSerialized()]
		private Bitmap			m_bmpBackBuffer;
		private Bitmap			m_bmpImage;
		[NonSerialized()]
		private Bitmap			m_bmpInvertSelectedBuffer;
		[NonSerialized()]
		private Bitmap			m_bmpPreview;
		[NonSerialized()]
		private AppForm			m_formHost;
		[NonSerialized()]
		private Graphics		m_gBackBuffer;
		[NonSerialized()]
		private Graphics		m_gInvertSelectedBuffer;
		private ArrayList		m_Groups;
		[NonSerialized()]
		private Group			m_grpSelected;
		[NonSerialized()]
		private Point			m_grpSelectedMouseOffset;
		[NonSerialized()]
		private int				m_intPuzzleStartTime;
		[NonSerialized()]
		private PuzzleOptions	m_PuzzleOptions;
		[NonSerialized()]
		private Random			m_rand;
		[NonSerialized()]
		private Rectangle		m_rcClientRect;

		[DllImport("winmm.dll")]
		private static extern bool PlaySound(string pszSound, IntPtr hmod, uint fdwSound);

		/// <summary>
		/// Bounds are inclusive pixel coordinates, so Left 10 and Right 19 give a Width of 10. A
		/// box never touched keeps Right and Bottom at -1 and reports a width or height below 1.
		/// </summary>
		private struct Rect
		{
			public int Top;
			public int Left;
			public int Bottom;
			public int Right;

			public int Width { get { return Right - Left + 1; } }
			public int Height { get { return Bottom - Top + 1; } }
		}

		public Puzzle(AppForm formHost, Rectangle rcClientRect, PuzzleOptions newPuzzleOptions)
		{
			m_formHost			= formHost;
			m_rcClientRect		= rcClientRect;
			m_grpSelectedMouseOffset = new Point(0, 0);
			m_rand				= new Random ();
			m_PuzzleOptions		= newPuzzleOptions;

			CreateBackBuffer();
		}		

		/// <summary>
		/// Loads the image and fits it to the client area, then scales it to PuzzlePercentage of
		/// that size; it is never enlarged. A 1600x900 image in an 800x600 area scales by 0.5, or
		/// by 0.4 at 80%, giving 640x360 with a 224x126 preview at 35%.
		/// </summary>
		private bool CreateAndSizeBitmap (string strFileName)
		{
			float fSizeFactor;
			bool	bSuccess = false;

			// Find the largest the image can be without clipping the edges
			//
			try
			{
				m_bmpImage = new Bitmap(strFileName);
			}
			catch
			{
				MessageBox.Show("Unknown Error Loading Selected Image File.");
				bSuccess = false;
			}

			if (m_bmpImage != null)
			{
				if (((float)m_rcClientRect.Width/m_bmpImage.Width) < 
						((float)m_rcClientRect.Height/m_bmpImage.Height))
					fSizeFactor = (float)m_rcClientRect.Width/m_bmpImage.Width;
				else
					fSizeFactor = (float)m_rcClientRect.Height/m_bmpImage.Height;
			
				// Adjust the image to the user's specified size
				//
				fSizeFactor = fSizeFactor * m_PuzzleOptions.PuzzlePercentage / 100.0f;

				if (fSizeFactor < 1)
				{
					int	iWidth = (int) (fSizeFactor * m_bmpImage.Width);
					int	iHeight = (int) (fSizeFactor * m_bmpImage.Height);

					using (Bitmap bmpLoaded = m_bmpImage)
						m_bmpImage = new Bitmap(bmpLoaded, iWidth, iHeight);

					if (m_bmpImage != null)
						bSuccess = true;
					else
						bSuccess = false;
				} else
					bSuccess = true;

				// Make the preview image
				//
				m_bmpPreview = new Bitmap(m_bmpImage, Convert.ToInt32(m_bmpImage.Width * 0.35), 
					Convert.ToInt32 (m_bmpImage.Height * 0.35));

				m_formHost.MinimumSize = new Size(800, 600);

			}

			return bSuccess;
		}

		/// <summary>
		/// Both buffers cover the whole client area. The invert buffer holds the background, the
		/// preview and every group except index 0. The back buffer is that plus group 0, and it is
		/// what Draw copies to the screen.
		/// </summary>
		private void CreateBackBuffer()
		{
			// Release the buffers of the previous size
			m_gBackBuffer?.Dispose();
			m_bmpBackBuffer?.Dispose();
			m_gInvertSelectedBuffer?.Dispose();
			m_bmpInvertSelectedBuffer?.Dispose();

			m_bmpBackBuffer		= new Bitmap(m_rcClientRect.Width, m_rcClientRect.Height,
											 PixelFormat.Format32bppArgb);
			m_gBackBuffer		= Graphics.FromImage(m_bmpBackBuffer);
			// Fill the bitmap with the background color
			//
			using (Brush brBackground = new SolidBrush (m_PuzzleOptions.BackgroundColor))
			{
				m_gBackBuffer.FillRectangle(brBackground, m_rcClientRect);
			}

			m_bmpInvertSelectedBuffer = new Bitmap(m_rcClientRect.Width, m_rcClientRect.Height,
				PixelFormat.Format32bppArgb);
			m_gInvertSelectedBuffer = Graphics.FromImage(m_bmpInvertSelectedBuffer);
			// Fill the invert buffer with the background color
			//
			using (Brush brBackground = new SolidBrush (m_PuzzleOptions.BackgroundColor))
			{
				m_gInvertSelectedBuffer.FillRectangle(brBackground, m_rcClientRect);
			}
		}

		/// <summary>
		/// Computes each group's box from the map. Every map entry must lie in 0 to iGroups-1.
		/// Returns false when a group owns no pixels, but the boxes are copied out either way.
		/// </summary>
		private bool CreateGroupBoundingBoxes(int[,] aGroupMap, 
				Rectangle[] arcBoundingBoxes, int iGroups)
		{
			bool	bSuccess = false;
			Rect [] arcTmp = new Rect[iGroups];

			int	iWidth  = m_bmpImage.Width;
			int	iHeight = m_bmpImage.Height;


			bSuccess = true;

			// Each box starts inverted, past the far edges, so the first pixel of the group sets
			// all four sides.
			for (int i = 0; i < iGroups; i++)
			{
				arcTmp[i].Left		= iWidth;
				arcTmp[i].Top		= iHeight;
				arcTmp[i].Right		= -1;
				arcTmp[i].Bottom	= -1;		
			}

			if (bSuccess)
			{
				for (int y = 0; y < m_bmpImage.Height; y++)
				{
					for (int x = 0; x < m_bmpImage.Width; x++)
					{
						int iGroup = aGroupMap[x, y];

						if (x < arcTmp[iGroup].Left)
							arcTmp[iGroup].Left = x;

						if (x > arcTmp[iGroup].Right)
							arcTmp[iGroup].Right = x;

						if (y < arcTmp[iGroup].Top)
							arcTmp[iGroup].Top = y;

						if (y > arcTmp[iGroup].Bottom)
							arcTmp[iGroup].Bottom = y;

					} // End for x
				} // End for y

				foreach (Rect rc in arcTmp)
				{
					if ((rc.Width < 1) || (rc.Height < 1))
					{
						bSuccess = false;
						break;
					}
				}

				for (int i = 0; i < iGroups; i++)
				{
					arcBoundingBoxes[i] = new Rectangle (arcTmp[i].Left, arcTmp[i].Top,
						arcTmp[i].Width, arcTmp[i].Height);
				}

			} // End if bSuccess

			return bSuccess;		
			
		} // End CreateGroupBoundingBoxes

		private bool CreateGroups (int[,] aGroupMap, int iGroups)
		{
		
			bool bSuccess = false;

			Rectangle[] arcBoundingBoxes = new Rectangle[iGroups];
			if (arcBoundingBoxes != null)
			{
				if (CreateGroupBoundingBoxes (aGroupMap, arcBoundingBoxes, iGroups))
				{
					m_Groups = new ArrayList(iGroups);
				
					if (m_Groups != null)
					{
						int	i;

						bSuccess = true;

						// All groups are created before any is initialised, so each InitGroup call
						// receives a list already holding all iGroups entries. Any failure leaves
						// m_Groups null.
						for (i = 0; i < iGroups; i++)
						{
							m_Groups.Add (new Group ());
						}

						for (i = 0; i < iGroups; i++)
						{
							Group grp = (Group) m_Groups[i];
							if ((grp == null) || (!grp.InitGroup(i, m_bmpImage, 
									aGroupMap, arcBoundingBoxes[i], m_Groups)))
							{
								m_Groups = null;
								bSuccess = false;
								break;
							}
						} // End for all groups
					}
				} // End if CreateGroupBoundingBoxes
			}

			if (!bSuccess)
					m_Groups = null;
		
			return bSuccess;
		}


		private bool CreateGroupsAndScramble ()
		{
			bool bSuccess = false;

			if (m_bmpImage != null)
			{
				int [,]	aGroupMap = new int[m_bmpImage.Width, m_bmpImage.Height];

				if (aGroupMap != null)
				{
					int iGroups = PopulateGroupMapFullyInterlocking(aGroupMap);
				
					if (iGroups > 0)
					{
						if (CreateGroups(aGroupMap, iGroups))
						{
							// The solved layout is drawn first, and Scramble then moves the groups
							// away one at a time. The timer starts only after scrambling, so the
							// animation is not counted.
							DrawToBackBuffer(m_rcClientRect);
							m_formHost.Invalidate();
							Scramble();
							m_intPuzzleStartTime = Environment.TickCount;
							// Return true
							bSuccess = true;
						}
							
					}
				}
			}
			return bSuccess;
		}


		/// <summary>
		/// Builds a tab mask in aInnieMap, where 1 marks a tab pixel. Row 0 is the neck on the
		/// seam, and rows grow toward the tip. X offsets are measured from the middle column.
		/// Random.Next excludes its upper bound, so offsets run from -45% to +44% of iWidth and the
		/// tip sits at 60 to 89% of iHeight, all inside the map.
		/// </summary>
		private void CreateInniesAndOuttiesForRect (int [,]	aInnieMap,
													int	iWidth,
													int	iHeight)
		{
			int iX, iY;
			double dXtmp;

			// The result is discarded; the call only advances the random sequence.
			m_rand.Next (2);

			int iMidWidth  = iWidth  / 2;

			for (iY = 0; iY < iHeight; iY++)
			{
				for (iX = 0; iX < iWidth; iX++)
				{
					aInnieMap[iX, iY] = 0;
				}
			}

			Point ptBottom = new Point (m_rand.Next (-15, 15) * iWidth / 100, m_rand.Next (60, 90) * iHeight / 100);
			Point ptLeft   = new Point (m_rand.Next (-45, -30) * iWidth / 100, m_rand.Next (35, 65) * ptBottom.Y / 100);
			Point ptRight  = new Point (m_rand.Next (30, 45) * iWidth / 100  , m_rand.Next (35, 65) * ptBottom.Y / 100);
			Point ptTop1   = new Point (m_rand.Next (-30, -15) * iWidth / 100, 0);
			Point ptTop2   = new Point (m_rand.Next (15, 30) * iWidth / 100  , 0);

			// Keeps each bulge at least as wide as the neck on its side.
			if (ptLeft.X > ptTop1.X)
				ptLeft.X = ptTop1.X;

			if (ptRight.X < ptTop2.X)	
				ptRight.X = ptTop2.X;

			// First the bottom part of the shape
			for (iY = ptBottom.Y; iY != ptRight.Y; iY--)
			{
				dXtmp = (1.0 - (double)((iY - ptRight.Y) * (iY - ptRight.Y)) / ((ptBottom.Y - ptRight.Y) * (ptBottom.Y - ptRight.Y))) * ptRight.X * ptRight.X;
				iX = (int) Math.Sqrt (dXtmp);

				for (; iX >= 0; iX--)
					aInnieMap[iMidWidth + iX, iY] = 1;
			} // End for iY

			// Now the small bottom side
			for (iY = ptBottom.Y; iY != ptLeft.Y; iY--)
			{
				dXtmp = (1.0 - (double)((iY - ptLeft.Y) * (iY - ptLeft.Y)) / ((ptBottom.Y - ptLeft.Y) * (ptBottom.Y - ptLeft.Y))) * ptLeft.X * ptLeft.X;
				iX = (int) (-1.0 * Math.Sqrt (dXtmp));

				for (; iX <= 0; iX++)
					aInnieMap[iMidWidth + iX, iY] = 1;				
			} // End for iY

			// Now the Left Bulge
			for (iY = ptLeft.Y; iY >= 0; iY--)
			{
				dXtmp = (double)iY / ptLeft.Y;

				// Maps rows ptLeft.Y down to 0 onto a sine running from +pi/2 to -pi/2. This eases
				// the edge from ptLeft.X at the bulge to ptTop1.X at the neck.
				dXtmp = (dXtmp - 0.5) * Math.PI;
				dXtmp = (Math.Sin (dXtmp) + 1.0) * (ptTop1.X - ptLeft.X) / 2.0;

				iX = (int) (-1.0 * dXtmp) + ptTop1.X;
				for (; iX <= 0; iX++)
					aInnieMap[iMidWidth + iX, iY] = 1;
			} // End for iY

			// Now the Right Bulge
			for (iY = ptRight.Y; iY >= 0; iY--)
			{
				dXtmp = (double)iY / ptRight.Y;
				dXtmp = (dXtmp - 0.5) * Math.PI;
				dXtmp = (Math.Sin (dXtmp) + 1.0) * (ptRight.X - ptTop2.X) / 2.0;

				iX = (int) dXtmp + ptTop2.X;
				for (; iX >= 0; iX--)
					aInnieMap[iMidWidth + iX, iY] = 1;
			} // End for iY


		} // End CreateInniesAndOuttiesForRect


		/// <summary>
		/// Cuts a tab across the vertical seam at iX, the left edge of the cell. Odd draws make the
		/// left neighbour grow into this cell, and even draws make this cell grow into the left
		/// neighbour. The tab box is 40% of the cell each way, so a 100x80 cell gets a 40x32 map
		/// before rotation.
		/// </summary>
		private void CreateLeftRightInniesAndOuttiesForRowAndCol (int [,]	aGroupMap,
																  int iX,
																  int iY,
																  int iWidth,
																  int iHeight)
		{
			int	[,]	aInnieMap;
			int	iLeftOrRight;
			int	iMidY = iY + (iHeight / 2);
			int	iInnieWidth  = (iWidth  * (60 - 20)) / 100;
			int	iInnieHeight = (iHeight * (60 - 20)) / 100;

			iLeftOrRight = m_rand.Next(201);

			aInnieMap = new int[iInnieWidth, iInnieHeight];

			switch (iLeftOrRight % 2)
			{
				case 0 : iLeftOrRight = -1;												break;
				case 1 : iLeftOrRight =  1;	FlipInnieMapAlongHorizontal (aInnieMap, iInnieWidth, iInnieHeight);		break;
			} // End switch

			// This is read before anything is written, and it is the group whose index the tab
			// pixels take: the left neighbour when iLeftOrRight is 1, this cell when it is -1.
			int iGroupOnOtherSide = aGroupMap[iX - iLeftOrRight, iMidY];

			CreateInniesAndOuttiesForRect (aInnieMap, iInnieWidth, iInnieHeight);
			// The shape is built with its neck along row 0. Swapping the axes puts the neck in
			// column 0 on the seam, with xx growing away from it in the direction of iLeftOrRight.
			aInnieMap = RotateInnieMap90 (aInnieMap, iInnieWidth, iInnieHeight);
			
			int tmp = iInnieWidth;
			iInnieWidth =  iInnieHeight;
			iInnieHeight = tmp;

			// Move upwards by half the height of the innie map
			iMidY = iMidY - (iInnieHeight / 2);

			for (int yy = 0; yy < iInnieHeight; yy++)
			{
				for (int xx = 0; xx < iInnieWidth; xx++)
				{
					if (aInnieMap[xx, yy] == 1)
						aGroupMap[iX + (iLeftOrRight * xx), iMidY + yy] = iGroupOnOtherSide;
				}
			}
		} // End CreateLeftRightInniesAndOuttiesForRowAndCol

		public bool CreateNewPuzzleFromImage(string strFileName)
		{
			bool	bSuccess = false;

			if (CreateAndSizeBitmap(strFileName))
				bSuccess = CreateGroupsAndScramble();

			return bSuccess;
		}

		/// <summary>
		/// Works like the left/right case, for the horizontal seam at iY and without rotation. Odd
		/// draws make the cell above grow down into this cell, and even draws make this cell grow
		/// up into it.
		/// </summary>
		private void CreateUpDownInniesAndOuttiesForRowAndCol (int [,]	aGroupMap,
																int iX,
																int iY,
																int iWidth,
																int iHeight)
		{
			int	[,]	OuttieMapToCombine;
			int	iUpOrDown;
			int	iMidX = iX + (iWidth / 2);		// X-coordinate for which the up or
												// down tab is being rendered on this pass
			int	iOuttieWidth  = (iWidth  * (60 - 20)) / 100;
			int	iOuttieHeight = (iHeight * (60 - 20)) / 100;

			iUpOrDown = m_rand.Next(201);

			OuttieMapToCombine = new int[iOuttieWidth, iOuttieHeight];

			switch (iUpOrDown % 2)
			{
				case 0 : iUpOrDown = -1;												break;
				case 1 : iUpOrDown =  1;	FlipInnieMapAlongHorizontal (OuttieMapToCombine, iOuttieWidth, iOuttieHeight);		break;
			} // End switch

			int iGroupOnOtherSide = aGroupMap[iMidX, iY - iUpOrDown];

			CreateInniesAndOuttiesForRect (OuttieMapToCombine, iOuttieWidth, iOuttieHeight);

			// Move left by half the width of the innie map
			iMidX = iMidX - (iOuttieWidth / 2);

			for (int yy = 0; yy < iOuttieHeight; yy++)
			{
				for (int xx = 0; xx < iOuttieWidth; xx++)
				{
					if (OuttieMapToCombine[xx, yy] == 1)
						aGroupMap[iMidX + xx, iY + (iUpOrDown * yy)] = iGroupOnOtherSide;
				}
			}
		} // End CreateUpDownInniesAndOuttiesForRowAndCol


		public void Dispose ()
		{
			// Release created images
			m_Groups = null;
			m_bmpImage?.Dispose();
			m_bmpImage = null;
			m_bmpPreview?.Dispose();
			m_formHost = null;

			// Release created buffers (in memory)
			m_gBackBuffer?.Dispose();
			m_bmpBackBuffer?.Dispose();
			m_gInvertSelectedBuffer?.Dispose();
			m_bmpInvertSelectedBuffer?.Dispose();
			m_bmpBackBuffer = null;
			m_gBackBuffer	= null;
			m_bmpInvertSelectedBuffer = null;
			m_gInvertSelectedBuffer = null;

		} // End Dispose

		/// <summary>
		/// Copies the invalidated area from the back buffer to the same position on the form.
		/// </summary>
		public void Draw(Graphics graphics, Rectangle rcInvalidated)
		{
			graphics.DrawImage(m_bmpBackBuffer,
								rcInvalidated.X,
								rcInvalidated.Y,
								rcInvalidated,
								GraphicsUnit.Pixel);
		}

		public void DrawToBackBuffer(Rectangle rcInvalidated)
		{
			if ((m_Groups != null) && (m_gBackBuffer != null))
			{
				// Only update the InvertSelect buffer on full refreshes
				//
				if (m_grpSelected == null)
					DrawToInvertSelectedBuffer();

				// Blt the state of the invert buffer to the back buffer
				//
				m_gBackBuffer.DrawImage(m_bmpInvertSelectedBuffer,
					rcInvalidated.X,
					rcInvalidated.Y,
					rcInvalidated,
					GraphicsUnit.Pixel);
				
				((Group) m_Groups[0]).DrawToBitmap(m_bmpBackBuffer);	
			}
		}

		public void DrawToInvertSelectedBuffer ()
		{
			if (m_Groups != null)
			{
				// Fill the invert buffer with the puzzle background color
				//
				using (Brush brBackground = new SolidBrush (m_PuzzleOptions.BackgroundColor))
				{
					m_gInvertSelectedBuffer.FillRectangle(brBackground, m_rcClientRect);
				}

				// The preview goes in before the groups so pieces cover it. Its fuchsia pixels are
				// skipped.
				if (m_PuzzleOptions.PreviewOn)
					Utils.DrawBitmapToBitmap (m_bmpPreview,m_bmpInvertSelectedBuffer,0,0,Color.Fuchsia);

				// Drawn from the back of the list down to index 1, so lower indices end up on top.
				// Index 0 is left for DrawToBackBuffer.
				for (int i = m_Groups.Count - 1; i >= 1; i--)
				{
					((Group)m_Groups[i]).DrawToBitmap(m_bmpInvertSelectedBuffer);
				}
			}		
		}
		
		private void FlipInnieMapAlongHorizontal(int[,] aInnieMap, int iWidth, int iHeight)
		{
			int temp;

			for (int i = 0, j = iHeight - 1; i < j; i++, j--)
			{
				for (int k = 0; k < iWidth; k++)
				{
					temp = aInnieMap[k, i];
					aInnieMap[k, i] = aInnieMap[k, j];
					aInnieMap[k, j] = temp;
				}
			}
		}

		private void FlipInnieMapAlongVertical(int[,] aInnieMap, int iWidth, int iHeight)
		{
			int temp;

			for (int i = 0, j = iWidth - 1; i < j; i++, j--)
			{
				for (int k = 0; k < iHeight; k++)
				{
					temp = aInnieMap[i, k];
					aInnieMap[i, k] = aInnieMap[j, k];
					aInnieMap[j, k] = temp;
				}
			}
		}

		public PuzzleOptions GetPuzzleOptions()
		{
			return m_PuzzleOptions;
		}

		public void OnMouseDown(System.Windows.Forms.MouseEventArgs e)
		{
			// Clicks are ignored while Scramble runs, because its DoEvents calls let mouse events
			// through.
			if ((m_Groups != null) && (!m_bIsScrambling))
			{
			
				// Determine which group the user selected
				//
				foreach (Group grp in m_Groups)
				{
					if (grp.IsPointInGroup(e.X, e.Y))
					{
						SelectGroup(grp, e.X, e.Y);
						break;
					}
				}
			}
		}

		public void OnMouseMove(System.Windows.Forms.MouseEventArgs e)
		{
			if ((m_Groups != null) && (m_grpSelected != null))
			{
				// Store the selected group's last drawn location
				//
				Rectangle rcPrevious = m_grpSelected.GetLocationRectangle();

				// Determine the selected group's new location
				//
				int xMoveTo = e.X - m_grpSelectedMouseOffset.X;
				// Keeping the grab offset holds the same point of the group under the cursor. The
				// clamps below keep the whole group inside the client area.
				int yMoveTo = e.Y - m_grpSelectedMouseOffset.Y;
			
				if (xMoveTo < 0)
					xMoveTo = 0;

				if (yMoveTo < 0)
					yMoveTo = 0;

				// If the new X or Y move off the screen,
				// clip them to the edge of the screen
				//
				int iMaxX = m_rcClientRect.Width - rcPrevious.Width;
				if (xMoveTo > iMaxX)
					xMoveTo = iMaxX;

				int iMaxY = m_rcClientRect.Height - rcPrevious.Height;
				if (yMoveTo > iMaxY)
					yMoveTo = iMaxY;

				Rectangle rcInvalidated = m_grpSelected.MoveTo(xMoveTo, yMoveTo);
				
				// Refresh the backbuffer with the new change in the puzzle
				//
				DrawToBackBuffer(rcPrevious);

				// Draw only the default region (area where the
				// selected group last appeared) or the rectangle
				// returned from the MoveTo routine to the
				// form's display surface.  Force that bit of the screen
				// to repaint itself
				//

				m_formHost.Invalidate(rcInvalidated);
				// Paints the invalidated area now rather than waiting for the message queue, so
				// the drag follows the mouse.
				m_formHost.Update();

			}
		}

		public void OnMouseUp(System.Windows.Forms.MouseEventArgs e)
		{
			if ((m_Groups != null) && (m_grpSelected != null))
			{
				// Check if the selected group should absorb any other groups
				//
				Group grpAbsorb = m_grpSelected.FindNextHookingGroup(m_PuzzleOptions.HookingRadius);

				// Keeps merging until no group is within HookingRadius, because each merge can
				// bring new groups into reach.
				while (grpAbsorb != null)
				{
					Rectangle rcInvalidated = m_grpSelected.AbsorbGroup(grpAbsorb);
					m_Groups.Remove(grpAbsorb);

					foreach (Group grp in m_Groups)
					{
						grp.GroupAbsorbedNotification(m_grpSelected, grpAbsorb);
					}

					// Refresh the invert buffer
					//
					DrawToInvertSelectedBuffer();

					// Redraw the real puzzle to the back buffer
					//
					DrawToBackBuffer(rcInvalidated);					
					
					// Redraw all parts of the puzzle that were invalided
					//
					m_formHost.Invalidate(rcInvalidated);

					if (m_PuzzleOptions.PlaySounds)
					{
						try
						{
							// A flags value of zero plays synchronously, so the UI waits until the
							// clip ends.
							PlaySound (Application.StartupPath + "\\piecelock.wav", IntPtr.Zero, 0x00000000);
						} 
						catch
						{ 
							MessageBox.Show ("Error Playing Sound Effect. To quit recieving this message turn sound effects OFF");
						}
					}


					// Retrace all the groups to see if there are any
					// groups that the selected group should absorb
					//
					grpAbsorb = m_grpSelected.FindNextHookingGroup(m_PuzzleOptions.HookingRadius);

					// Checked inside the loop, so the time is reported only on the release that
					// makes the last merge. 125000 ticks is 125 seconds, shown as 2 minute(s) and
					// 5 seconds.
					if ((m_Groups.Count == 1) && (m_PuzzleOptions.TimePuzzle))
					{
						int	intSeconds = (Environment.TickCount - m_intPuzzleStartTime)/ 1000;
											
						string strMinutes, strSeconds;
		
						strMinutes = Convert.ToString(intSeconds / 60);
						strSeconds = Convert.ToString(intSeconds - (Convert.ToInt32(strMinutes) * 60));
										
						MessageBox.Show ("You completed the Puzzle in "+strMinutes+" minute(s) and "+strSeconds+" seconds.");
					}

				} // End while absorbing groups
			
				// Always deselect the selected group when the mouse button's up
				//
				SelectGroup(null, 0, 0);
			}

		}

		/// <summary>
		/// Fills aGroupMap with a group index for every pixel and returns the group count. For 100
		/// target pieces on a 640x360 image that is 7 rows by 13 columns, which gives 91 groups.
		/// Both counts must be at least 1, or the divisions below throw.
		/// </summary>
		private int PopulateGroupMapFullyInterlocking(int[,] aGroupMap)
		{
			int x;
			int y;
			int	iCurrentGroup;

			int iWidth	= m_bmpImage.Width;
			int iHeight	= m_bmpImage.Height;

			// Determine the number of groups and their rough dimensions
			//
			int iGroupRows = (int) Math.Sqrt ( (double) m_PuzzleOptions.TargetPieces * iHeight / iWidth );
			int iGroupColumns = (int) Math.Sqrt ( (double) m_PuzzleOptions.TargetPieces * iWidth / iHeight );
			int iGroupWidth = iWidth / iGroupColumns;
			int iGroupHeight = iHeight / iGroupRows;
			int[] arcGroupWidths = new int[iGroupColumns];
			int[] arcGroupHeights = new int[iGroupRows];

			// First create X divisions in the puzzle
			//
			y = 0;
			while (y < iGroupColumns)
			{
				arcGroupWidths[y] = iGroupWidth;
				y++;
			}
			// Spread the remaining pixels out through the initial divisions
			//
			int iRemainder = iWidth - (iGroupColumns * iGroupWidth);
			y = 0;
			while (y < iRemainder)
			{
				arcGroupWidths[y]++;
				y++;
			}

			// Now create Y divisions in the puzzle
			//
			y = 0;
			while (y < iGroupRows)
			{
				arcGroupHeights[y] = iGroupHeight;
				y++;
			}
			// Spread the remaining pixels out through the initial divisions
			//
			iRemainder = iHeight - (iGroupRows * iGroupHeight);
			y = 0;
			while (y < iRemainder)
			{
				arcGroupHeights[y]++;
				y++;
			}

			// create an array of integers for the puzzle
			//
			int iRow = 0;
			int iColumn = 0;
			int xCurrent = 0;
			int yCurrent = 0;
			iCurrentGroup = -1;


			for (iRow = 0; iRow < iGroupRows; iRow++)
			{
				xCurrent = 0;
				for (iColumn = 0; iColumn < iGroupColumns; iColumn++)
				{
					// Groups are numbered row by row, so a cell's index is iRow * iGroupColumns +
					// iColumn, and the highest index is one less than the count returned.
					iCurrentGroup++;
						
					for (x = 0; x < arcGroupWidths[iColumn]; x++)
					{
						for (y = 0; y < arcGroupHeights[iRow];y++)
						{
							aGroupMap[xCurrent + x, yCurrent + y] = iCurrentGroup;
						}
					}

					// Tabs are cut only into the cell above and the cell to the left, because
					// those are already filled. A tab cut into a later cell would be overwritten
					// when that cell is filled.
					if (iRow != 0)
					{
						// Not on the first pass, make upwards and downwards innies and outties

						CreateUpDownInniesAndOuttiesForRowAndCol (aGroupMap,
							xCurrent,
							yCurrent,
							arcGroupWidths[iColumn],
							arcGroupHeights[iRow]);
					}

					if (iColumn != 0)
					{
						// Not on the first pass, make left and right innies and outties

						CreateLeftRightInniesAndOuttiesForRowAndCol (aGroupMap,
							xCurrent,
							yCurrent,
							arcGroupWidths[iColumn],
							arcGroupHeights[iRow]);
					}			
					xCurrent = xCurrent + arcGroupWidths[iColumn];
				}
				yCurrent = yCurrent + arcGroupHeights[iRow];
			}

			return iGroupRows * iGroupColumns;
		}

		/// <summary>
		/// Rebuilds the non-serialized state after loading a saved puzzle. The preview is remade
		/// from the saved image at the same 35%.
		/// </summary>
		public void ResetupAfterDeserialize(AppForm	formHost, 
			Rectangle	rcClientRect, 
			PuzzleOptions	newPuzzleOptions)
		{
			m_formHost			= formHost;
			m_rcClientRect		= rcClientRect;
			m_grpSelectedMouseOffset = new Point(0, 0);
			m_rand				= new Random ();
			m_PuzzleOptions		= newPuzzleOptions;
			m_intPuzzleStartTime = Environment.TickCount;

			CreateBackBuffer();

			m_bmpPreview = new Bitmap(m_bmpImage, Convert.ToInt32(m_bmpImage.Width * 0.35), 
				Convert.ToInt32 (m_bmpImage.Height * 0.35));

			DrawToBackBuffer(m_rcClientRect);
			m_formHost.Invalidate();					
		}

		/// <summary>
		/// Groups past the new right or bottom edge are pulled back so their far edge sits on it.
		/// Their other coordinate is kept.
		/// </summary>
		public void Resize(Rectangle rcClientRect)
		{
			if (m_Groups != null)
			{
				int	x, y;

				// Update to the new display surface size
				//
				m_rcClientRect = rcClientRect;


				// ReCreate the backbuffer
				//
				CreateBackBuffer();

				// Loop through all the groups so no pieces can end up off the screen.
				//
				foreach (Group grp in m_Groups)
				{
					// Check to see if this Group is hanging off the right side of the screen
					//
					if (grp.GetLocationRectangle().Right > m_rcClientRect.Right)
					{
						// If it is, move it back in bounds
						//
						x = m_rcClientRect.Right - grp.GetLocationRectangle().Width;
					}
					else
						// else it's fine as is
						//
						x = grp.GetLocationRectangle().Left;

					// Same procedure for the bottom of the screen
					//
					if (grp.GetLocationRectangle().Bottom > m_rcClientRect.Bottom)
					{
						y = m_rcClientRect.Bottom - grp.GetLocationRectangle().Height;
					}
					else
						y = grp.GetLocationRectangle().Top;

					// Register the new location
					//
					grp.MoveTo(x,y);
				}

				// Use our new location to update out backbuffer
				//
				DrawToBackBuffer(m_rcClientRect);

				m_formHost.Invalidate();

			}
		}


		/// <summary>
		/// Reuses the already sized image and cuts a new set of pieces with fresh random tabs.
		/// </summary>
		public bool RestartPuzzle ()
		{
			bool bSuccess = false;

			// Zero out what may not be a new puzzle
			//
			m_Groups = null;

			// First check that there is actually an image file to work with
			//
			if (m_bmpImage != null)
			{
				bSuccess = CreateGroupsAndScramble ();
			}

			// Return success
			//
			return bSuccess;
		}
		
		// Helper function for making left and right innies and outties on row and col
		//
		private int [,] RotateInnieMap90 (int [,] aInnieMapSrc, int iWidth, int iHeight)
		{
			// The result is the transpose of the source: entry [x, y] moves to [y, x], so the
			// caller swaps width and height.
			int	[,] aInnieMapDest = new int [iHeight, iWidth];

			for (int yy = 0; yy < iHeight; yy++)
			{
				for (int xx = 0; xx < iWidth; xx ++)
				{
					aInnieMapDest[yy, xx] = aInnieMapSrc[xx, yy];
				}
			}
			return aInnieMapDest;
		}

		/// <summary>
		/// Moves each group to a random spot where it fits fully. Random.Next needs a non-negative
		/// bound, so every group must be no larger than the client area.
		/// </summary>
		public void Scramble()
		{
			if (m_Groups != null)
			{
				m_bIsScrambling = true;

				int iMaxWidth = m_rcClientRect.Width;
				int iMaxHeight = m_rcClientRect.Height;

				foreach (Group grp in m_Groups)
				{
					// Store old puzzle group location
					Rectangle rcInvalidatedStart = grp.GetLocationRectangle();

					// Move it somewhere on the screen...
					grp.MoveTo(m_rand.Next(iMaxWidth - grp.Width), m_rand.Next(iMaxHeight - grp.Height));

					// Store new puzzle group location
					Rectangle rcInvalidatedEnd = grp.GetLocationRectangle();

					// Redraw the backbuffer to reflect the new group locations
					DrawToBackBuffer(rcInvalidatedStart);
					DrawToBackBuffer(rcInvalidatedEnd);

					// Invalidate the display, which forces a WM_PAINT message on most platforms
					//
					m_formHost.Invalidate(rcInvalidatedStart, false);
					// Each move is painted through DoEvents before the next one, which is why
					// m_bIsScrambling guards OnMouseDown.
					m_formHost.Invalidate(rcInvalidatedEnd, false);

					// Prevent the application from consuming machine resources while it
					// draws the new scrambled groups. Allows PC to do backround tasks and regain control.
					Application.DoEvents();

				} // End foreach group
				m_bIsScrambling = false;
			}
		}

		/// <summary>
		/// Passing null only clears the selection; nothing is redrawn.
		/// </summary>
		private void SelectGroup(Group grp, int iX, int iY)
		{
			if (grp != null)
			{
				// Store the group's current position
				//
				Rectangle rcLocation = grp.GetLocationRectangle();

				// Save the group that was selected
				//
				m_grpSelected = grp;

				// Store the mouse's position within the selected group when
				// the selection was made
				//
				m_grpSelectedMouseOffset.X = iX - rcLocation.X;
				m_grpSelectedMouseOffset.Y = iY - rcLocation.Y;

				// Move the selected group to the front of the array
				//
				m_Groups.Remove(grp);
				// Index 0 makes the group topmost and leaves it out of the invert buffer redrawn
				// next, so dragging only copies buffers.
				m_Groups.Insert(0, grp);

				// Redraw all unselected groups to the invert buffer
				//
				DrawToInvertSelectedBuffer();

				// Refresh the back buffer, so the highlighted group will appear
				// topmost in the display
				//
				DrawToBackBuffer(rcLocation);

				// Make the screen redraw the selected group
				//
				m_formHost.Invalidate(rcLocation);
			}
			else
			{
				// Lead mouse selection to nothing
				//
				m_grpSelected = null;
			}
		}


		/// <summary>
		/// When no group is selected, the back buffer refresh also redraws the invert buffer, so
		/// new background and preview settings show at once.
		/// </summary>
		public void SetPuzzleOptions(PuzzleOptions NewPuzzleOptions)
		{
			// Load new options
			//
			m_PuzzleOptions = NewPuzzleOptions;
						
			// Refresh the backbuffer
			//
			DrawToBackBuffer(m_rcClientRect);
			// Invalidate the display, which forces a WM_PAINT message on most platforms
			//
			m_formHost.Invalidate();	
		}
	}
}
