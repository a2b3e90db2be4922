using System;
using System.Collections.Generic;
using UWDataImport.UWData;

namespace UWDataImport.Presentation {

	/// <summary>
	/// Builds the paperdoll page, its marks and the paperdoll figure from the original art. The page
	/// is the paperdoll tile of the main backdrop with the weight stone filled and its right side
	/// widened. The figure keeps the body and armour pixels that differ from the page underneath.
	/// </summary>
	public static class UWPaperdollBuilder {

		/// <summary>First page column that can carry UW2 marks.</summary>
		private const int Uw2MarksLeft = 5;

		/// <summary>
		/// The weight stone on the main backdrop. It is cut out and filled with the pixels
		/// <see cref="WeightStoneFillRows"/> rows below it.
		/// </summary>
		public static readonly UWRectInt WeightStone = new UWRectInt( 298, 57, 13, 10 );

		/// <summary>How many rows the stone's surroundings are shifted down to fill it.</summary>
		public const int WeightStoneFillRows = 12;

		/// <summary>The stone's blue-grey is the only saturated pixel in its neighbourhood: max-min over max below that is stone.</summary>
		private const float WeightStoneSaturation = 0.35f;

		/// <summary>
		/// The paperdoll tile of the main backdrop. It is widened on its right side only. The shield
		/// stays where it is, and the weight stone is filled.
		/// </summary>
		public static readonly UWRectInt PaperdollPage = UWClassicLayout.Paperdoll.Page;

		/// <summary>Width of the shipped paperdoll page in pixels.</summary>
		public const int PaperdollPageWidth = 86;

		/// <summary>
		/// The whole paperdoll is shifted two columns right.
		/// </summary>
		public const int PaperdollShift = 2;

		/// <summary>Logical place of the paperdoll body strip right of the shift (pixels): x 260, y 11.</summary>
		public const int PaperdollBodyX = 260;
		public const int PaperdollBodyY = 11;

		/// <summary>Index of the first creation-screen body image among the character buttons.</summary>
		private const int CreationBodyImage = 17;

		/// <summary>
		/// The paperdoll page of the active layout.
		/// </summary>
		public static UWPicture BuildPage( UWTextures pOTextures ) => UWGameProfiles.LayoutOf( pOTextures ).BuildPaperdollPage( pOTextures );

		/// <summary>UW2 keeps no backdrop to carve: the page is the first panel picture.</summary>
		internal static UWPicture Uw2Page( UWTextures pOTextures ) => UWPicture.From( pOTextures.GetTextureByType( UWTexture.TextureTypes.PANELS, 0 ) );

		/// <summary>The shipped UW2 page: the panel backdrop cut to at most 79x71.</summary>
		public static UWPicture ComposePageUw2( UWPicture pOPage ) => pOPage.Crop( new UWRectInt( 0, 0, Math.Min( pOPage.Width, 79 ), Math.Min( pOPage.Height, 71 ) ) );

		/// <summary>
		/// The UW2 marks page: from column 5 on, page pixels darker than 12 become black marks and
		/// pixels lighter than 90 become white marks.
		/// </summary>
		/// <param name="pOCarve">
		/// The carve colours: [0] for the black recess, the last one for the white mark. Without them the
		/// marks keep the page's own colours.
		/// </param>
		public static UWPicture ComposeMarksUw2( UWPicture pOPage, List<UWColor32> pOCarve = null ) {

			UWPicture lOP = ComposePageUw2( pOPage );
			UWPicture lOMarks = new UWPicture( lOP.Width, lOP.Height );

			// The one-pixel border and the columns left of 5 never receive marks.
			for ( int liY = 1; liY < lOP.Height - 1; liY++ ) {
				for ( int liX = Uw2MarksLeft; liX < lOP.Width - 1; liX++ ) {

					UWColor32 lOPixel = lOP.Get( liX, liY );
					float lfLuma = UWPixelRules.Luma( lOPixel );
					// For example, luma 8 gives a black mark, 95 gives a white mark, and 50 leaves
					// the pixel unset.
					bool lbBlack = lfLuma <= 12f;

					if ( lbBlack || lfLuma >= 90f ) {
						lOMarks.Set( liX, liY, pOCarve != null && pOCarve.Count > 0 ? ( lbBlack ? pOCarve[0] : pOCarve[pOCarve.Count - 1] ) : lOPixel );
					}
				}
			}

			return lOMarks;
		}

		/// <summary>An UW2 armour piece on the figure: palette index 0 is the transparency hole.</summary>
		public static UWPicture PieceUw2( UWTexture pOPiece ) {

			UWPicture lOPicture = UWPicture.From( pOPiece );
			byte[] lyIndices = pOPiece.PaletteIndices;

			// The loop stops at the shorter of the pixel and index arrays. Without indices, the
			// picture stays as From returned it.
			for ( int liI = 0; lyIndices != null && liI < lOPicture.Pixels.Length && liI < lyIndices.Length; liI++ ) {
				lOPicture.Pixels[liI] = lyIndices[liI] == 0 ? UWPixelOps.Transparent : UWPixelOps.Opaque( lOPicture.Pixels[liI] );
			}

			return lOPicture;
		}

		/// <summary>
		/// The UW2 paperdoll figure at its original place: the body keeps its pixels where the page
		/// differs, the first piece is freed against the page, the other pieces are drawn over it,
		/// and only the largest connected piece is kept.
		/// </summary>
		public static UWPicture ComposeFigureUw2( UWPicture pOPage, UWPicture pOBody, IList<UWPicture> pOArmour, IList<(int X, int Y)> pOAt, out int piOriginX, out int piOriginY ) {

			UWPaperdollGeometry lOGeometry = UWPaperdollGeometry.Uw2;
			int liLeft = lOGeometry.BodyX;
			int liTop = lOGeometry.BodyY;
			int liRight = liLeft + pOBody.Width;
			int liBottom = liTop + pOBody.Height;

			for ( int liI = 0; liI < pOArmour.Count; liI++ ) {
				if ( pOArmour[liI] != null ) {
					liLeft = Math.Min( liLeft, pOAt[liI].X );
					liTop = Math.Min( liTop, pOAt[liI].Y );
					liRight = Math.Max( liRight, pOAt[liI].X + pOArmour[liI].Width );
					liBottom = Math.Max( liBottom, pOAt[liI].Y + pOArmour[liI].Height );
				}
			}

			UWPicture lOResult = new UWPicture( liRight - liLeft, liBottom - liTop );

			for ( int liY = 0; liY < pOBody.Height; liY++ ) {
				for ( int liX = 0; liX < pOBody.Width; liX++ ) {

					int liPageX = lOGeometry.BodyX - lOGeometry.Page.X + liX;
					int liPageY = lOGeometry.BodyY - lOGeometry.Page.Y + liY;
					UWColor32 lOB = pOBody.Get( liX, liY );

					// Body pixels outside the page have nothing to match against, so they are
					// kept.
					bool lbPage = liPageX >= 0 && liPageY >= 0 && liPageX < pOPage.Width && liPageY < pOPage.Height
						&& UWPixelRules.SameRgb( lOB, pOPage.Get( liPageX, liPageY ) );

					if ( !lbPage ) {
						lOResult.Set( lOGeometry.BodyX - liLeft + liX, lOGeometry.BodyY - liTop + liY, UWPixelOps.Opaque( lOB ) );
					}
				}
			}

			// ArmourOrder may name indexes beyond the armour list; those are skipped.
			foreach ( int liI in lOGeometry.ArmourOrder ) {

				UWPicture lOU = liI < pOArmour.Count ? pOArmour[liI] : null;

				if ( lOU != null ) {

					int liOutX = pOAt[liI].X;
					int liOutY = pOAt[liI].Y;

					// Piece 0 is written with Set instead of Overlay. Its opaque pixels that match
					// the page turn transparent, even over body pixels already drawn there.
					if ( liI != 0 ) {
						lOResult.Overlay( lOU, liOutX - liLeft, liOutY - liTop );
					} else {
						for ( int liY = 0; liY < lOU.Height; liY++ ) {
							for ( int liX = 0; liX < lOU.Width; liX++ ) {

								UWColor32 lOP = lOU.Get( liX, liY );

								if ( lOP.A != 0 ) {
									// the headcarve is freed against the page
									int liPageX = liOutX - lOGeometry.Page.X + liX;
									int liPageY = liOutY - lOGeometry.Page.Y + liY;
									bool lbPage = liPageX >= 0 && liPageY >= 0 && liPageX < pOPage.Width && liPageY < pOPage.Height && UWPixelRules.SameRgb( lOP, pOPage.Get( liPageX, liPageY ) );
									lOResult.Set( liOutX - liLeft + liX, liOutY - liTop + liY, lbPage ? UWPixelOps.Transparent : lOP );
								}
							}
						}
					}
				}
			}

			// This runs after all pieces are drawn, so the largest group is chosen over body and
			// pieces together.
			fKeepLargestPiece( lOResult );
			piOriginX = liLeft;
			piOriginY = liTop;
			return lOResult;
		}

		/// <summary>
		/// Keeps only the largest 4-connected group of non-transparent pixels and makes everything
		/// else transparent. On a tie, the group found first in row-major order wins, because only
		/// a strictly larger size replaces the current choice.
		/// </summary>
		private static void fKeepLargestPiece( UWPicture pOPicture ) {

			int liWidth = pOPicture.Width;
			int[] lyLabel = new int[pOPicture.Pixels.Length];
			// Entry 0 belongs to label 0, which marks unlabelled or transparent pixels. Groups are
			// numbered from 1 as their sizes are appended.
			List<int> lOSizes = new List<int> { 0 };
			Stack<int> lOStack = new Stack<int>();

			for ( int liStart = 0; liStart < lyLabel.Length; liStart++ ) {
				if ( lyLabel[liStart] == 0 && pOPicture.Pixels[liStart].A != 0 ) {

					int liNumber = lOSizes.Count;
					int liCount = 0;
					// Labelling on push rather than on pop keeps a pixel from being pushed twice.
					lyLabel[liStart] = liNumber;
					lOStack.Push( liStart );

					while ( lOStack.Count > 0 ) {
						int liIndex = lOStack.Pop();
						int liX = liIndex % liWidth;
						liCount++;
						// Left and right neighbours are cut off at the row ends so the fill does
						// not wrap onto the next row. Neighbours above and below that fall out of
						// range are caught by the bounds test.
						int[] liNeighbours = { liX > 0 ? liIndex - 1 : -1, liX < liWidth - 1 ? liIndex + 1 : -1, liIndex - liWidth, liIndex + liWidth };
						foreach ( int liI in liNeighbours ) {
							if ( liI >= 0 && liI < lyLabel.Length && lyLabel[liI] == 0 && pOPicture.Pixels[liI].A != 0 ) {
								lyLabel[liI] = liNumber;
								lOStack.Push( liI );
							}
						}
					}

					lOSizes.Add( liCount );
				}
			}

			int liLargest = 0;
			for ( int liI = 1; liI < lOSizes.Count; liI++ ) if ( lOSizes[liI] > lOSizes[liLargest] ) liLargest = liI;
			for ( int liI = 0; liI < lyLabel.Length; liI++ ) if ( lyLabel[liI] != liLargest ) pOPicture.Pixels[liI] = UWPixelOps.Transparent;
		}

		/// <summary>
		/// The shipped page: the main backdrop cut to the tile with the weight stone filled, every
		/// result column taken from its main column, the right circle edge widened.
		/// </summary>
		public static UWPicture ComposePage( UWPicture pOMain ) {

			// The stone is filled on the cropped tile before columns are remapped, so the fill
			// works on unshifted tile columns.
			UWPicture lOPage = pOMain.Crop( PaperdollPage );
			fRemoveWeightStone( lOPage );

			UWPicture lOResult = new UWPicture( PaperdollPageWidth, lOPage.Height );

			for ( int liResult = 0; liResult < PaperdollPageWidth; liResult++ ) {

				int liMainColumn = PageColumnToMain( liResult );
				int liColumn = liMainColumn - PaperdollPage.X;

				for ( int liY = 0; liY < lOPage.Height; liY++ ) {
					lOResult.Set( liResult, liY, fRightWideningPixel( lOPage, liResult, liY, liColumn ) );
				}
			}

			return lOResult;
		}

		/// <summary>
		/// Result columns 78..81: circle pixels are taken from two columns left, and where the
		/// mapped column lies on a right circle the colour is taken from a nearby row off the circle.
		/// </summary>
		private static UWColor32 fRightWideningPixel( UWPicture pOPage, int piX, int piY, int piColumn ) {

			const int cliPageRight = 78;

			if ( piX < cliPageRight || piX >= cliPageRight + 4 ) return pOPage.Get( piColumn, piY );

			int liOld = piX - 2;
			// Only result column 78 passes this test; it reads column 76 when that pixel lies on a
			// right circle.
			if ( liOld <= cliPageRight - 2 && fOnRightCircle( liOld, piY ) ) return pOPage.Get( liOld, piY );
			if ( !fOnRightCircle( piColumn, piY ) ) return pOPage.Get( piColumn, piY );

			// the piece outside this backdrop variant's rightmost circle turns back left: take its
			// colour from the nearest row where the circle has a gap
			foreach ( int liD in new[] { 6, -6, 9, -9, UWPaperdollBuilder.WeightStoneFillRows, -12 } ) {
				int liY = piY + liD;
				if ( liY < 0 || liY >= pOPage.Height ) continue;
				if ( !fOnRightCircle( piColumn, liY ) ) return pOPage.Get( piColumn, liY );
			}

			return pOPage.Get( piColumn, piY );
		}

		/// <summary>
		/// PageCircles rows hold x, y, radius and ring thickness. Only rows 1 and 3 are tested
		/// here, so the table needs at least four rows.
		/// </summary>
		private static bool fOnRightCircle( int piX, int piY ) {

			foreach ( int liI in new[] { 1, 3 } ) {

				float lfDx = piX - UWMainFrame.PageCircles[liI, 0];
				float lfDy = piY - UWMainFrame.PageCircles[liI, 1];

				if ( Math.Abs( (float)Math.Sqrt( lfDx * lfDx + lfDy * lfDy ) - UWMainFrame.PageCircles[liI, 2] ) <= UWMainFrame.PageCircles[liI, 3] ) return true;
			}

			return false;
		}

		private static void fRemoveWeightStone( UWPicture pOPage ) {

			int liLeft = WeightStone.X - PaperdollPage.X;
			int liTop = WeightStone.Y - PaperdollPage.Y;
			//	cut out every unsaturated stone pixel together with its neighbours and fill the hole
			//	from the pixels WeightStoneFillRows rows below
			bool[,] lbMask = new bool[WeightStone.Width + 2, WeightStone.Height + 2];

			// Mask index m stands for page coordinate liLeft - 1 + m. Stone pixel x sits at mask x
			// + 1, so marking x..x+2 covers its 3x3 neighbourhood. The mask is two wider and
			// taller to hold that one-pixel rim.
			for ( int liY = 0; liY < WeightStone.Height; liY++ ) {
				for ( int liX = 0; liX < WeightStone.Width; liX++ ) {
					UWColor32 lOPixel = pOPage.Get( liLeft + liX, liTop + liY );
					int liB = Math.Max( lOPixel.R, Math.Max( lOPixel.G, lOPixel.B ) );
					int liS = Math.Min( lOPixel.R, Math.Min( lOPixel.G, lOPixel.B ) );
					// A pixel whose brightest channel is 0 counts as unsaturated, which also keeps
					// the division away from zero. For example, (100, 110, 140) gives 40 / 140 ≈
					// 0.29, which is under 0.35, so the pixel is cut.
					if ( liB == 0 || ( liB - liS ) / (float)liB < WeightStoneSaturation )
						for ( int liDy = 0; liDy <= 2; liDy++ )
							for ( int liDx = 0; liDx <= 2; liDx++ )
								lbMask[liX + liDx, liY + liDy] = true;
				}
			}

			// The fill reads from this crop of the whole page, which is taken before the loop
			// below writes into pOPage. Filled pixels therefore never serve as the source for
			// later fills.
			UWPicture lOSource = pOPage.Crop( new UWRectInt( 0, 0, pOPage.Width, pOPage.Height ) );

			for ( int liY = 0; liY < WeightStone.Height + 2; liY++ ) {
				for ( int liX = 0; liX < WeightStone.Width + 2; liX++ ) {
					int liPx = liLeft - 1 + liX;
					int liPy = liTop - 1 + liY;

					// A masked pixel keeps its colour when its source row, 12 rows below it, lies
					// past the page bottom.
					if ( lbMask[liX, liY] && liPy + WeightStoneFillRows < pOPage.Height )
						pOPage.Set( liPx, liPy, lOSource.Get( liPx, liPy + WeightStoneFillRows ) );
				}
			}
		}

		/// <summary>
		/// Maps a page column onto its main backdrop column: columns 0..4 stay, columns 5..77 come
		/// from two columns left, columns 78.. from four columns left, clamped to the tile.
		/// </summary>
		public static int PageColumnToMain( int piColumn ) {

			int liMainLocal;
			// Main-local columns 3, 4, 74 and 75 are each read twice: for example, 3 and 5 both
			// read 3, and 76 and 78 both read 74. Column 10 reads 8, and column 85 reads 81,
			// clamped to the tile width less one.
			if ( piColumn < 5 ) liMainLocal = piColumn;
			else if ( piColumn < 7 ) liMainLocal = piColumn - 2;
			else if ( piColumn < 78 ) liMainLocal = piColumn - 2;
			else liMainLocal = piColumn - 4;

			return PaperdollPage.X + Math.Min( Math.Max( liMainLocal, 0 ), PaperdollPage.Width - 1 );
		}

		/// <summary>
		/// The marks page of the active layout — see ComposeMarks.
		/// </summary>
		public static UWPicture BuildMarks( UWTextures pOTextures, List<UWColor32> pOCarve = null ) => UWGameProfiles.LayoutOf( pOTextures ).BuildPaperdollMarks( pOTextures, pOCarve );

		/// <summary>
		/// The shipped marks page: pixels on the page circles that stand out from their neighbourhood,
		/// coloured with the carve colours when given; with carve colours the inside of larger circles
		/// is hollowed out.
		/// </summary>
		public static UWPicture ComposeMarks( UWPicture pOMain, List<UWColor32> pOCarve = null ) {

			UWPicture lOP = pOMain.Crop( PaperdollPage );
			UWPicture lOResult = new UWPicture( PaperdollPageWidth, lOP.Height );
			float[] lfLuma = new float[lOP.Width * lOP.Height];
			// This is a 7x7 window around each ring pixel, 49 entries in all.
			float[] lfWindow = new float[49];

			for ( int liY = 0; liY < lOP.Height; liY++ )
				for ( int liX = 0; liX < lOP.Width; liX++ ) lfLuma[liY * lOP.Width + liX] = UWPixelRules.Luma( lOP.Get( liX, liY ) );

			for ( int liY = 0; liY < lOP.Height; liY++ ) {
				for ( int liX = 0; liX < lOP.Width; liX++ ) {

					UWColor32 lOPixel = lOP.Get( liX, liY );
					bool lbMark = false;

					// Circles are tried in order until one marks the pixel. A ring pixel without
					// enough accent still lets later circles try.
					for ( int liI = 0; !lbMark && liI < UWMainFrame.PageCircles.GetLength( 0 ); liI++ ) {

						float lfDx = liX - UWMainFrame.PageCircles[liI, 0];
						float lfDy = liY - UWMainFrame.PageCircles[liI, 1];
						float lfRadius = UWMainFrame.PageCircles[liI, 2];
						float lfDistance = (float)Math.Sqrt( lfDx * lfDx + lfDy * lfDy );
						float lfThickness = UWMainFrame.PageCircles[liI, 3];

						// the recesses are cut on the radius, not on the ring
						if ( pOCarve != null && lfRadius > 3.0f && lfDistance < lfRadius - lfThickness ) {
							lOPixel = UWHudTuning.Slot.Hollow;
							lbMark = true;
						} else if ( lfDistance >= lfRadius - lfThickness && lfDistance <= lfRadius + lfThickness ) {

							//	accent pixels over the local detail
							int liN = 0;
							for ( int liDy = -3; liDy <= 3; liDy++ )
								for ( int liDx = -3; liDx <= 3; liDx++ ) {
									// Clamping at the edges repeats border pixels instead of
									// shrinking the window. liN therefore always ends at 49, and
									// the median is entry 24.
									int liNx = Math.Min( Math.Max( liX + liDx, 0 ), lOP.Width - 1 );
									int liNy = Math.Min( Math.Max( liY + liDy, 0 ), lOP.Height - 1 );
									lfWindow[liN++] = lfLuma[liNy * lOP.Width + liNx];
								}

							Array.Sort( lfWindow, 0, liN );
							// Luma 40 over a window median of 55 gives an accent of -15. That
							// passes the threshold of 9 and takes carve colour 0.
							float lfAccent = lfLuma[liY * lOP.Width + liX] - lfWindow[liN / 2];
							lbMark = Math.Abs( lfAccent ) > 9f;
							if ( lbMark && pOCarve != null && pOCarve.Count > 0 )
								lOPixel = lfAccent < 0 ? pOCarve[0] : pOCarve[pOCarve.Count - 1];
						}
					}

					// shifted two columns right like the page
					if ( lbMark && liX + 2 < lOResult.Width ) lOResult.Set( liX + 2, liY, lOPixel );
				}
			}

			return lOResult;
		}

		/// <summary>
		/// The paperdoll figure of the active layout: the body picture and the armour pieces at
		/// their logical places.
		/// </summary>
		public static UWPicture BuildFigure( UWTextures pOTextures, int piBody, IList<UWPicture> pOArmour, IList<(int X, int Y)> pOAt, out int piOriginX, out int piOriginY ) {
			UWPicture lOBody = UWPicture.From( pOTextures.GetTextureByType( UWTexture.TextureTypes.BODIES, piBody ) );
			return UWGameProfiles.LayoutOf( pOTextures ).BuildPaperdollFigure( pOTextures, piBody, lOBody, pOArmour, pOAt, out piOriginX, out piOriginY );
		}

		/// <summary>
		/// The UW1 figure over the main backdrop: the creation-screen body picture, when present,
		/// marks the inside of the body.
		/// </summary>
		public static UWPicture BuildFigureUw1( UWTextures pOTextures, int piBody, UWPicture pOBody, IList<UWPicture> pOArmour, IList<(int X, int Y)> pOAt, out int piOriginX, out int piOriginY ) {

			UWTexture lOCreation = null;
			// A creation image that cannot be fetched counts as absent. The body is then freed by
			// UWPageFreer instead of by the creation mask.
			try { lOCreation = pOTextures.GetTextureByType( UWTexture.TextureTypes.CHRBTNS, UWPaperdollBuilder.CreationBodyImage + piBody ); } catch { lOCreation = null; }
			byte[] lyCreation = lOCreation?.GetMainPaletteIndices();

			return ComposeFigure( UWMainFrame.Picture( pOTextures ), pOBody, piBody, lyCreation, lyCreation != null ? lOCreation.Width : 0, lyCreation != null ? lOCreation.Height : 0, pOArmour, pOAt, out piOriginX, out piOriginY );
		}

		/// <summary>The shipped freeing: see BuildFigureUw1, takes pre-built body and armour pictures (pieces may be built with other game profiles).</summary>
		public static UWPicture ComposeFigure( UWPicture pOMain, UWPicture pOBody, int piBody, byte[] pyCreation, int piCreationWidth, int piCreationHeight, IList<UWPicture> pOArmour, IList<(int X, int Y)> pOAt, out int piOriginX, out int piOriginY ) {

			int liLeft = PaperdollBodyX;
			int liTop = PaperdollBodyY;
			int liRight = PaperdollBodyX + pOBody.Width;
			int liBottom = PaperdollBodyY + pOBody.Height;

			// The result is the union of the body and every non-null piece. For example, a body at
			// 260 with width 20 and a piece at 255 with width 30 give left 255 and right 285, so
			// the width is 30. pOAt needs an entry for each non-null piece.
			for ( int liI = 0; liI < pOArmour.Count; liI++ ) {
				if ( pOArmour[liI] != null ) {
					liLeft = Math.Min( liLeft, pOAt[liI].X );
					liTop = Math.Min( liTop, pOAt[liI].Y );
					liRight = Math.Max( liRight, pOAt[liI].X + pOArmour[liI].Width );
					liBottom = Math.Max( liBottom, pOAt[liI].Y + pOArmour[liI].Height );
				}
			}

			UWPicture lOResult = new UWPicture( liRight - liLeft, liBottom - liTop );

			UWMask lOInside = new UWMask( pOBody.Width, pOBody.Height );
			// True when the body pixel matches any backdrop pixel in the 5x5 window around the
			// body pixel's own place.
			bool fPageNear( int piX, int piY ) {

				UWColor32 lOBodyPixel = pOBody.Get( piX, piY );

				for ( int liDy = -2; liDy <= 2; liDy++ )
					for ( int liDx = -2; liDx <= 2; liDx++ ) {
						UWColor32 lOPagePixel = pOMain.Get( PaperdollBodyX + piX + liDx, PaperdollBodyY + piY + liDy );

						if ( UWPixelRules.SameRgb( lOBodyPixel, lOPagePixel ) ) return true;
					}

				return false;
			}

			bool fOpenSide( int piX, int piY ) {

				for ( int liI = 0; liI < 4; liI++ ) {

					int liX = piX + ( liI == 0 ? 1 : liI == 1 ? -1 : 0 );
					int liY = piY + ( liI == 2 ? 1 : liI == 3 ? -1 : 0 );

					// A side is open when the neighbour lies outside the body picture, or is
					// outside the mask and not outline black.
					if ( !lOInside.Contains( liX, liY ) || ( !lOInside[liX, liY] && !UWPixelRules.IsOutlineBlack( pOBody.Get( liX, liY ) ) ) ) return true;
				}

				return false;
			}

			if ( pyCreation != null ) {

				//	inside = non-zero creation pixel; then two border layers are peeled off where the
				//	body pixel equals the backdrop, or where the side is open and the backdrop colour is near
				int liOffsetX = piBody < 5 ? 2 : 4;
				int liOffsetY = piBody < 5 ? 1 : 2;

				for ( int liY = 0; liY < piCreationHeight; liY++ )
					for ( int liX = 0; liX < piCreationWidth; liX++ ) {

						int liBodyX = liX + liOffsetX;
						int liBodyY = liY + liOffsetY;

						if ( pyCreation[liY * piCreationWidth + liX] != 0 && liBodyX < pOBody.Width && liBodyY < pOBody.Height ) lOInside[liBodyX, liBodyY] = true;
					}

				for ( int liLayer = 0; liLayer < 2; liLayer++ ) {

					List<int> lOEdge = new List<int>();

					for ( int liY = 0; liY < pOBody.Height; liY++ )
						for ( int liX = 0; liX < pOBody.Width; liX++ ) {

							int liIndex = liY * pOBody.Width + liX;

							if ( lOInside.Bits[liIndex] ) {

								// The border tests come first, so neighbour indices are only read
								// for pixels away from the picture edge. An edge pixel is one with
								// a 4-neighbour outside the mask.
								bool lbEdge = liX == 0 || liY == 0 || liX == pOBody.Width - 1 || liY == pOBody.Height - 1 || !lOInside.Bits[liIndex - 1] || !lOInside.Bits[liIndex + 1] || !lOInside.Bits[liIndex - pOBody.Width] || !lOInside.Bits[liIndex + pOBody.Width];

								UWColor32 lOBodyPixel = pOBody.Get( liX, liY );
								UWColor32 lOPagePixel = pOMain.Get( PaperdollBodyX + liX, PaperdollBodyY + liY );

								if ( lbEdge && ( UWPixelRules.SameRgb( lOBodyPixel, lOPagePixel ) || ( fOpenSide( liX, liY ) && fPageNear( liX, liY ) ) ) ) lOEdge.Add( liIndex );
							}
						}

					// All edge pixels are collected before any bit is cleared, so each layer peels
					// exactly one ring. Clearing bits in place would let the peel run through the
					// body in one pass.
					foreach ( int liIndex in lOEdge ) lOInside.Bits[liIndex] = false;
				}
			} else {
				UWPicture lOFree = UWPageFreer.Free( pOMain, pOBody, PaperdollBodyX, PaperdollBodyY, true );

				for ( int liI = 0; liI < lOInside.Bits.Length; liI++ ) lOInside.Bits[liI] = lOFree.Pixels[liI].A > 0;
			}

			for ( int liY = 0; liY < pOBody.Height; liY++ ) {
				for ( int liX = 0; liX < pOBody.Width; liX++ ) {

					UWColor32 lOBodyPixel = pOBody.Get( liX, liY );

					// Outline-black pixels that are off the mask are still drawn wherever
					// lOInside.AnyAround holds for them.
					if ( lOInside[liX, liY] || ( UWPixelRules.IsOutlineBlack( lOBodyPixel ) && lOInside.AnyAround( liX, liY ) ) ) lOResult.Set( PaperdollBodyX - liLeft + liX, PaperdollBodyY - liTop + liY, lOBodyPixel );
				}
			}

			// Pieces are drawn in index order, each one over the earlier ones; piece 0 goes
			// through the freer instead of Overlay.
			for ( int liI = 0; liI < pOArmour.Count; liI++ ) {

				UWPicture lOU = pOArmour[liI];

				if ( lOU == null ) continue;

				int liOutX = pOAt[liI].X;
				int liOutY = pOAt[liI].Y;

				if ( liI != 0 ) {
					lOResult.Overlay( lOU, liOutX - liLeft, liOutY - liTop );
				} else {
					//	the headcarve freed against the backdrop with its transparent pixels filled black:
					//	freed pixels keep their colours, the others become transparent
					UWPicture lOMask = new UWPicture( lOU.Width, lOU.Height );

					for ( int liY = 0; liY < lOU.Height; liY++ )
						for ( int liX = 0; liX < lOU.Width; liX++ ) lOMask.Set( liX, liY, lOU.Get( liX, liY ).A > 0 ? lOU.Get( liX, liY ) : UWPixelOps.Black );

					UWPicture lOFreed = UWPageFreer.Free( pOMain, lOMask, liOutX, liOutY, false );

					for ( int liY = 0; liY < lOU.Height; liY++ )
						for ( int liX = 0; liX < lOU.Width; liX++ ) {

							if ( lOU.Get( liX, liY ).A == 0 ) continue;

							if ( lOFreed.Get( liX, liY ).A > 0 ) lOResult.Set( liOutX - liLeft + liX, liOutY - liTop + liY, lOU.Get( liX, liY ) );
							else lOResult.Set( liOutX - liLeft + liX, liOutY - liTop + liY, UWPixelOps.Transparent );
						}
				}
			}

			// Result pixel (0,0) stands at logical (piOriginX, piOriginY).
			piOriginX = liLeft;
			piOriginY = liTop;
			return lOResult;
		}
	}
}
