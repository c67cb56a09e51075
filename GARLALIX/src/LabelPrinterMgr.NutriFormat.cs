using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using BRADEVAN;

namespace GARLALIX
{
	partial class LabelPrinterMgr
	{
		/// <summary>
		/// Writes the nutrition block into builder. dimOut and adjCnt always hold the values from
		/// the last build call, and the builder holds only that build's text.
		/// </summary>
		private static void BldNutriLinAll(System.Text.StringBuilder builder, ComboLabel label, int xLfBorder,
		out int dimOut, out int adjCnt, int yPos = 0, int yAdj1 = 0, int yAdj2 = 0, int yAdj3 = 0, int yAdj4 = 0)
		{
			bool lineComplete = false;
			int nutrifactsFontAdjust = 0;
            adjCnt = 0;
			switch (label.NutriFormat)
			{
				case NutriFactsFormat.NRegL:
					// Pre-incremented in the loop, so the first landscape attempt uses 243, then
					// 244, and so on.
					Int32 fontAdj = 242;
					if (label.IsLandscape)
					{
						// The loop ends only when the builder returns true. Clearing first keeps
						// text from failed attempts out of the output.
						do
						{
							++fontAdj;
							builder.Clear();
							// Landscape always builds at y 7 with zero adjustments, ignoring yPos
							// and yAdj1 to yAdj4.
							lineComplete = BldNutriLinReg(builder, label, xLfBorder, fontAdj, ref nutrifactsFontAdjust, out dimOut, out adjCnt, 7, 0, 0, 0, 0);
						} while (!lineComplete); //if its not done going through all branches, make the font smaller and build again
						// nutrifactsFontAdjust is passed by ref and carries the value set during
						// the fitting pass. The rebuild reuses the fitted scale.
						if (nutrifactsFontAdjust > 0) //if we have to make any other overall font size adjustments for the entire label
						{
							builder.Clear();
							lineComplete = BldNutriLinReg(builder, label, xLfBorder, fontAdj, ref nutrifactsFontAdjust, out dimOut, out adjCnt, 7, 0, 0, 0, 0);
						}
					}
					else
						lineComplete = BldNutriLinReg(builder, label, xLfBorder, 393, ref nutrifactsFontAdjust, out dimOut, out adjCnt, yPos, yAdj1, yAdj2, yAdj3, yAdj4);
					break;
				case NutriFactsFormat.NPartSm:

					int fontAdj2 = 242;
					if (label.IsLandscape)
					{
						do
						{
							++fontAdj2;
							builder.Clear();
							lineComplete = BldNutriLinSm(builder, label, xLfBorder, fontAdj2, ref nutrifactsFontAdjust, out dimOut, out adjCnt, 7, 0, 0, 0, 0);
						} while (!lineComplete); //if its not done going through all branches, make the font smaller and build again
						if (nutrifactsFontAdjust > 0) //if we have to make any other overall font size adjustments for the entire label
						{
							builder.Clear();
							lineComplete = BldNutriLinSm(builder, label, xLfBorder, fontAdj2, ref nutrifactsFontAdjust, out dimOut, out adjCnt, 7, 0, 0, 0, 0);
						}
					}
					else
						lineComplete = BldNutriLinSm(builder, label, xLfBorder, 393, ref nutrifactsFontAdjust, out dimOut, out adjCnt, yPos, yAdj1, yAdj2, yAdj3, yAdj4);
					break;
				default:
					// The smallest format starts lower, so its first attempt uses 172.
					Int32 fontAdj3 = 171;
					if (label.IsLandscape)
					{
						do
						{
							++fontAdj3;
							builder.Clear();
							lineComplete = BldNutriLinSmallest(builder, label, xLfBorder, fontAdj3, ref nutrifactsFontAdjust, out dimOut, out adjCnt, 7, 0, 0, 0, 0);
						} while (!lineComplete); //if its not done going through all branches, make the font smaller and build again
						if (nutrifactsFontAdjust > 0) //if we have to make any other overall font size adjustments for the entire label
						{
							builder.Clear();
							lineComplete = BldNutriLinSmallest(builder, label, xLfBorder, fontAdj3, ref nutrifactsFontAdjust, out dimOut, out adjCnt, 7, 0, 0, 0, 0);
						}
					}
					else
						lineComplete = BldNutriLinSmallest(builder, label, xLfBorder, 393, ref nutrifactsFontAdjust, out dimOut, out adjCnt, yPos, yAdj1, yAdj2, yAdj3, yAdj4);
					break;
			}//end switch statement for which print format is being used.

		}//end BldNutriLinAll method
	}
}
