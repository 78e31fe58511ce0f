using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;

namespace JigSawedME_2
{
	[Serializable]
	public class Group
	{
		public Group()
		{
		}

		#region Properties
		public int Height
		{
			get { return m_rcLocation.Height; }
		}

		public int Width
		{
			get { return m_rcLocation.Width; }
		}
		#endregion

		#region Private Member Variables
		private ArrayList m_AdjacentGroups = new ArrayList(8);
		private Bitmap m_bmpGroup;
		private Rectangle m_rcBaseLocation;
		private Rectangle m_rcLocation;
		private Color ms_TransparentColor = Color.Fuchsia;
		#endregion

		#region "AbsorbAdjacentGroups"
		// moved the grpOther's previously adjacent list into our own list
		private void AbsorbAdjacencyList(Group grpOther)
		{
			foreach(Group grpTesting in grpOther.m_AdjacentGroups)
			{
				if((grpTesting != null) && (grpTesting != this))
				{	// if it's not us and not null
					if(!m_AdjacentGroups.Contains(grpTesting))
						m_AdjacentGroups.Add(grpTesting);
				}
			}
			// Delete grpOther last, since it may have appeared in its own copied entries.
			m_AdjacentGroups.Remove(grpOther); // remove the absorbed group from our list
		}

		// moves the other group to correctly connect with this group (based on relative distance in the bases)
		// then calculates how much space is now taken to draw both groups and returns it
		public Rectangle AbsorbGroup(Group grpOther)
		{
			Rectangle rcInvalidArea;
			int iXDelta, iYDelta;

			// Offset between the two pieces in the original picture; the other group is moved so
			// this offset holds on screen too.
			iXDelta = grpOther.m_rcBaseLocation.X - m_rcBaseLocation.X;
			iYDelta = grpOther.m_rcBaseLocation.Y - m_rcBaseLocation.Y;

			// Example: other base X 100 and ours 60 give iXDelta 40, so with the other at screen X
			// 300 we move to 260.
			rcInvalidArea = MoveTo(grpOther.m_rcLocation.X - iXDelta, grpOther.m_rcLocation.Y - iYDelta);
		
			// now to combined our area taken (and make sure requested drawing area matches this)
			Rectangle rcCombined = Utils.GetBoundingRectangle(m_rcLocation, grpOther.m_rcLocation);

			// Like a drag, keep the combined group at x and y of 0 or more, since the move above
			// can go past the left or top edge.
			if(rcCombined.X < 0)
				rcCombined.X = 0;

			if(rcCombined.Y < 0)
				rcCombined.Y = 0;

			Rectangle rcBaseCombined = Utils.GetBoundingRectangle(m_rcBaseLocation, grpOther.m_rcBaseLocation);

			// The bitmap must be built before the base rectangle is replaced, because the copy
			// offsets are measured from the old base.
			CreateAbsorbedBitmap(grpOther, rcBaseCombined);

			m_rcBaseLocation = rcBaseCombined; // this is the new base
			m_rcLocation = rcCombined;

			AbsorbAdjacencyList(grpOther);
			// The returned area covers where we were before moving and the combined area now, so
			// the caller redraws both.
			return Utils.GetBoundingRectangle(rcInvalidArea, rcCombined);
		}

		private void CreateAbsorbedBitmap(Group grpOther, Rectangle rcBaseCombined)
		{
			CreateAbsorbedBitmapUnsafe(grpOther, rcBaseCombined);
		}

		private unsafe void CreateAbsorbedBitmapUnsafe(Group grpOther, Rectangle rcBaseCombined)
		{ // create a new bitmap of the new combined size with both group images on it
			int x, y, xOffset, yOffset;
			Bitmap bmpNew;
			byte[] transColor = new byte[4];

			// When the other group's base rectangle already covers ours, its bitmap is large
			// enough, so our pixels are drawn straight onto it and that bitmap becomes ours; no
			// new bitmap is allocated.
			if(grpOther.m_rcBaseLocation.Contains(m_rcBaseLocation))
			{ // if its base contains ours, then use its bitmap...    
				bmpNew = grpOther.m_bmpGroup; // since we may replace our bitmap with bmpNew!
				int iWidth = rcBaseCombined.Width;
				int iHeight = rcBaseCombined.Height;

				Rectangle rctNew = new Rectangle(0, 0, iWidth, iHeight);
				Rectangle rctOld = new Rectangle(0, 0, m_bmpGroup.Width, m_bmpGroup.Height);

				// set the bitmap's first pixel to what it should be...
				Color colOutside = bmpNew.GetPixel(0, 0);
			
				// The corner pixel is forced to the transparent colour so the locked bytes at
				// Scan0 give the exact key to skip. The real pixel is put back afterwards, unless
				// one of our pixels was drawn there.
				bmpNew.SetPixel(0, 0, ms_TransparentColor);

				// use LockBits to get the raw pointers for fast operation
				BitmapData bmpDataNew = bmpNew.LockBits(rctNew,
					System.Drawing.Imaging.ImageLockMode.ReadWrite, 
					PixelFormat.Format32bppArgb);

				IntPtr bmpNewPtr = bmpDataNew.Scan0;
				int iNewStride = bmpDataNew.Stride;
				
				BitmapData bmpDataOld = m_bmpGroup.LockBits(rctOld,
					System.Drawing.Imaging.ImageLockMode.ReadWrite, 
					PixelFormat.Format32bppArgb);

				IntPtr bmpOldPtr = bmpDataOld.Scan0;
				int iOldStride = bmpDataOld.Stride;

				byte* bmpPtrNew = (byte *)(void *)bmpNewPtr;

				transColor[0] = *bmpPtrNew;
				transColor[1] = *(bmpPtrNew + 1);
				transColor[2] = *(bmpPtrNew + 2);
				transColor[3] = *(bmpPtrNew + 3);

				xOffset = m_rcBaseLocation.X - rcBaseCombined.X;
				yOffset = m_rcBaseLocation.Y - rcBaseCombined.Y;

				// Example: our base at (30,20) inside a combined base at (10,10) gives xOffset 20
				// and yOffset 10, so drawing starts 10 rows and 80 bytes into the destination.
				bmpPtrNew += ((iNewStride * yOffset) + (xOffset * 4));

				byte* bmpPtrOld = (byte *)(void *)bmpOldPtr;

				int iWidthOne = (m_bmpGroup.Width * 4);
				int iOldOffset = (iOldStride - iWidthOne);
				int iNewOffset = iNewStride - iWidthOne;

				for(y = 0; y < m_bmpGroup.Height; y++)
				{
					for(x = 0; x < iWidthOne; x += 4)
					{ // if it's not transparent then draw it onto the bitmap...
						// Pixels matching the key colour are skipped so the destination keeps
						// whatever is already there.
						if((*bmpPtrOld != transColor[0])
							|| (*(bmpPtrOld + 1) != transColor[1])
							|| (*(bmpPtrOld + 2) != transColor[2])
							|| (*(bmpPtrOld + 3) != transColor[3]))
						{
							*bmpPtrNew = *bmpPtrOld;
							*(bmpPtrNew + 1) = *(bmpPtrOld + 1);
							*(bmpPtrNew + 2) = *(bmpPtrOld + 2);
							*(bmpPtrNew + 3) = *(bmpPtrOld + 3);
						}

						bmpPtrNew += 4;
						bmpPtrOld += 4;
					}
					
					// Skip the row padding plus the destination columns to the right of the copied
					// area, so the next row starts at the same column.
					bmpPtrNew += iNewOffset;
					bmpPtrOld += iOldOffset;
				}

				// we're done here so cleanup!
				m_bmpGroup.UnlockBits(bmpDataOld);
				bmpNew.UnlockBits(bmpDataNew);

				if (bmpNew.GetPixel(0, 0).ToArgb() == ms_TransparentColor.ToArgb())
					bmpNew.SetPixel(0, 0, colOutside);
			}
			else
			{ // we must combine the two bitmaps into one larger one...
				int iWidth = rcBaseCombined.Width;
				int iHeight = rcBaseCombined.Height;

				Rectangle rctNew = new Rectangle(0, 0, iWidth, iHeight);
				Rectangle rctOld = new Rectangle(0, 0, 
					grpOther.m_bmpGroup.Width, 
					grpOther.m_bmpGroup.Height);
			
				Rectangle rctMine = new Rectangle(0, 0, 
					m_bmpGroup.Width, 
					m_bmpGroup.Height);

				// create the new bitmap that is large enough to store both
				bmpNew = new Bitmap(iWidth, iHeight, m_bmpGroup.PixelFormat);
				// A new bitmap starts out all zero, so after this call the corner pixel read below
				// decides which bytes count as transparent, and the whole bitmap is filled with
				// them before either image is drawn.
				bmpNew.MakeTransparent(ms_TransparentColor);
				
				bmpNew.SetPixel(0, 0, ms_TransparentColor);

				// use LockBits to get the raw pointers for fast operation
				BitmapData bmpDataNew = bmpNew.LockBits(rctNew,
					System.Drawing.Imaging.ImageLockMode.ReadWrite, 
					PixelFormat.Format32bppArgb);

				IntPtr bmpNewPtr = bmpDataNew.Scan0;
				int iNewStride = bmpDataNew.Stride;

				// use LockBits to get the raw pointers for fast operation
				BitmapData bmpDataOld = grpOther.m_bmpGroup.LockBits(rctOld,
					System.Drawing.Imaging.ImageLockMode.ReadWrite, 
					PixelFormat.Format32bppArgb);

				IntPtr bmpOldPtr = bmpDataOld.Scan0;
				int iOldStride = bmpDataOld.Stride;

				// use LockBits to get the raw pointers for fast operation
				BitmapData bmpDataMine = m_bmpGroup.LockBits(rctMine,
					System.Drawing.Imaging.ImageLockMode.ReadWrite, 
					PixelFormat.Format32bppArgb);

				IntPtr bmpMyPtr = bmpDataMine.Scan0;
				int iMyStride = bmpDataMine.Stride;

				byte* bmpPtrNew = (byte *)(void *)bmpNewPtr;
				int iNewOffset = iNewStride - iWidth * 4;

				// check the top left corner for transparency color
				transColor[0] = *bmpPtrNew;
				transColor[1] = *(bmpPtrNew + 1);
				transColor[2] = *(bmpPtrNew + 2);
				transColor[3] = *(bmpPtrNew + 3);

				// Fill every pixel with the key colour so areas covered by neither group stay
				// transparent.
				for(y = 0; y < iHeight; y++)
				{ // fill the unused pixels with the correctly colored ones...
					for(x = 0; x < iWidth; x++)
					{
						for(int i = 0; i < 4; i++)
							bmpPtrNew[i] = transColor[i];
	
						bmpPtrNew += 4;
					}
					
					bmpPtrNew += iNewOffset;
				}

				xOffset = grpOther.m_rcBaseLocation.X - rcBaseCombined.X;
				yOffset = grpOther.m_rcBaseLocation.Y - rcBaseCombined.Y;

				bmpPtrNew = (byte *)(void *)bmpNewPtr;
				bmpPtrNew += ((iNewStride * yOffset) + (xOffset * 4));
				
				byte* bmpPtrOld = (byte *)(void *)bmpOldPtr;

				int iWidthOne = (grpOther.m_bmpGroup.Width * 4);
				int iOldOffset = (iOldStride - iWidthOne);

				iNewOffset = iNewStride - iWidthOne;

				// The other group is drawn first and ours second, so where both have opaque pixels
				// ours wins.
				for(y = 0; y < grpOther.m_bmpGroup.Height; y++)
				{ // if it's not transparent then draw it onto the bitmap...
					for(x = 0; x < iWidthOne; x += 4)
					{
						if((*bmpPtrOld != transColor[0])
							|| (*(bmpPtrOld + 1) != transColor[1])
							|| (*(bmpPtrOld + 2) != transColor[2])
							|| (*(bmpPtrOld + 3) != transColor[3]))
						{
							*bmpPtrNew = *bmpPtrOld;
							*(bmpPtrNew + 1) = *(bmpPtrOld + 1);
							*(bmpPtrNew + 2) = *(bmpPtrOld + 2);
							*(bmpPtrNew + 3) = *(bmpPtrOld + 3);
						}

						bmpPtrNew += 4;
						bmpPtrOld += 4;
					}
					
					bmpPtrNew += iNewOffset;
					bmpPtrOld += iOldOffset;
				}

				// now do the same for my bitmap...			
				xOffset = m_rcBaseLocation.X - rcBaseCombined.X;
				yOffset = m_rcBaseLocation.Y - rcBaseCombined.Y;

				bmpPtrNew = (byte *)(void *)bmpNewPtr;
				bmpPtrNew += ((iNewStride * yOffset) + (xOffset * 4));

				bmpPtrOld = (byte *)(void *)bmpMyPtr;
				iWidthOne = (m_bmpGroup.Width * 4);
				iOldOffset = (iMyStride - iWidthOne);
				iNewOffset = iNewStride - iWidthOne;

				for(y = 0; y < m_bmpGroup.Height; y++)
				{ // if it's not transparent then draw it onto the bitmap...
					for(x = 0; x < iWidthOne; x += 4)
					{
						if((*bmpPtrOld != transColor[0])
							|| (*(bmpPtrOld + 1) != transColor[1])
							|| (*(bmpPtrOld + 2) != transColor[2])
							|| (*(bmpPtrOld + 3) != transColor[3]))
						{
							*bmpPtrNew = *bmpPtrOld;
							*(bmpPtrNew + 1) = *(bmpPtrOld + 1);
							*(bmpPtrNew + 2) = *(bmpPtrOld + 2);
							*(bmpPtrNew + 3) = *(bmpPtrOld + 3);
						}

						bmpPtrNew += 4;
						bmpPtrOld += 4;
					}
					
					bmpPtrNew += iNewOffset;
					bmpPtrOld += iOldOffset;
				}

				// we're done here so cleanup!
				m_bmpGroup.UnlockBits(bmpDataMine);
				grpOther.m_bmpGroup.UnlockBits(bmpDataOld);
				bmpNew.UnlockBits(bmpDataNew);
			}
			
			// we'll always use the new bitmap!
			m_bmpGroup.Dispose();
			m_bmpGroup = bmpNew;
		}
		#endregion

		#region "FindNextHooked"
		private bool DoesGroupHook(Group grpOther, int iMaxDelta)
		{
			// if the relative x and y distances between the two are less then delta, they're hooked!
			int iXDistNow = grpOther.m_rcLocation.X - m_rcLocation.X, 
				iYDistNow = (grpOther.m_rcLocation.Y - m_rcLocation.Y),
				iXDistBase = grpOther.m_rcBaseLocation.X - m_rcBaseLocation.X, 
				iYDistBase = (grpOther.m_rcBaseLocation.Y - m_rcBaseLocation.Y);

			// Both offsets must differ from the original by less than iMaxDelta pixels; a
			// difference equal to iMaxDelta does not hook.
			return (!Equals(grpOther) 
				&& (Math.Abs(iXDistNow - iXDistBase) < iMaxDelta)
				&& (Math.Abs(iYDistNow - iYDistBase) < iMaxDelta));
		}


		#endregion

		#region Member Functions
		public void DrawToBitmap(Bitmap bmpDest)
		{
			Utils.DrawBitmapToBitmap(m_bmpGroup, bmpDest, 
				m_rcLocation.X, m_rcLocation.Y, ms_TransparentColor);
		}

		public Group FindNextHookingGroup(int iMaxDelta)
		{
			// Returns the first adjacent group in list order that hooks, or null if none does.
			foreach(Group grpOther in m_AdjacentGroups)
			{
				if(DoesGroupHook(grpOther, iMaxDelta) == true)
					return grpOther;
			}

			return null;
		}

		public Rectangle GetLocationRectangle()
		{
			return m_rcLocation;
		}

		/// <summary>
		/// Any group that listed the absorbed group now lists the absorbing one instead, without
		/// duplicates.
		/// </summary>
		public void GroupAbsorbedNotification(Group grpAbsorbing, Group grpAbsorbed)
		{
			// this is May not be adjacent anymore, adjust our list!
			if(m_AdjacentGroups.Contains(grpAbsorbed))
			{
				m_AdjacentGroups.Remove(grpAbsorbed);
				if(!m_AdjacentGroups.Contains(grpAbsorbing))
					m_AdjacentGroups.Add(grpAbsorbing);
			}
		}

		// this typically occurs once and only once per group, and must be called to initalize
		public bool InitGroup(int iGroupNum, Bitmap bmpImage, int[,] groupMap, 
			Rectangle rcBoundingBox, ArrayList aGroups)	
		{
			bool bStatus = false;

			// we need to create a new bitmap that's the size of our bounding box 
			// then copy our pixel data into the bitmap marking other pixels as background...
			m_bmpGroup = bmpImage.Clone(rcBoundingBox, bmpImage.PixelFormat);
			if(m_bmpGroup == null) return bStatus;
			m_bmpGroup.MakeTransparent(ms_TransparentColor);

            if (m_AdjacentGroups == null) return bStatus;
			// build an adjacency list by checking the bounding rect of the group 
			// left and right edges for other group numbers in the map
			int iPrevGroup = -1;
			// Every pixel in the bounding box that belongs to another group adds that group as a
			// neighbour, both ways, and is painted transparent here.
			for(int x = rcBoundingBox.Width - 1; x >= 0; x--)
			{
				for(int y = rcBoundingBox.Height - 1; y >= 0; y--)
				{	// i decided to go from bottom right to top left, since we're
					// more likely to push any background pixels that way...
					int iTestX = x + rcBoundingBox.Left;
					int iTestY = y + rcBoundingBox.Top;
					
					// groupMap is indexed in picture coordinates, so the bounding box must lie
					// inside it, and every group number met must be a valid index into aGroups.
					int iTestGroup = groupMap[iTestX, iTestY];
					if(iTestGroup != iGroupNum)
					{ // we only want to check it out if its not us!
						// and that we haven't already added the adjacency for it (collisions are slow)
						if(iPrevGroup != iTestGroup)
						{ // if we don't alread have it added, then get the pointer from the reference (avoid copies!)
							Group grpToAdd = (Group)aGroups[iTestGroup];
							if(!m_AdjacentGroups.Contains(grpToAdd))
							{ // and make sure it's not already on our list!
								m_AdjacentGroups.Add(grpToAdd);
								iPrevGroup = iTestGroup;	// won't bother until it changes again!
								if(grpToAdd.m_AdjacentGroups != null)
									grpToAdd.m_AdjacentGroups.Add(this);
							}
						}
						
						// this isn't one of our pixels, so make it transparent!
						m_bmpGroup.SetPixel(x, y, ms_TransparentColor);
					}
				}
			}

			// the rectangle starts at the group location!
			m_rcBaseLocation = rcBoundingBox;
			// The screen location starts equal to the base, so a fresh group sits at its solved
			// position.
			m_rcLocation = rcBoundingBox;
			
			return true;
		}

		public bool IsPointInGroup(int x, int y)
		{	// for now use a rectangle rather then accurate point data...
			if(m_rcLocation.Contains(x, y))
			{		// use relative position to our group bitmap to get transparency (false for transparent)
				// The bounding rectangle only narrows the test; pixels in the transparent colour
				// count as outside the group.
				return !(m_bmpGroup.GetPixel(x - m_rcLocation.X, y - m_rcLocation.Y).ToArgb() == ms_TransparentColor.ToArgb());
			}
			return false;
		}

		// moves our top left to the specified point and returns the
		// area we must redraw to paint this properly
		public Rectangle MoveTo(int x, int y)
		{
			Rectangle rcInvalidRect = GetLocationRectangle();
			m_rcLocation.X = x;
			m_rcLocation.Y = y;
		
			// Covers both the old and new positions so moving leaves no trace behind.
			return Utils.GetBoundingRectangle(rcInvalidRect, m_rcLocation);
		}
		#endregion
	}
}
