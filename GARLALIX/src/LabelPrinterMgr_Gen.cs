/*
 * Builds printer command text into a StringBuilder: a landscape three-column Nutrition Facts
 * table, and the optional paragraphs that follow a label body, placed one under another. Placement
 * rests on dot widths: SumOfDots adds per-character widths from per-font tables, and
 * FitsInPrtRange compares that total with a margin span to decide when text is replaced by "** TOO
 * LONG **" or split across lines. The tail builders pass four ref line-adjust counters and a
 * running y position through every BldStrMultiLine call, so each paragraph starts where the
 * previous one ended. The printer helpers open a connection, send one command string and close it
 * again.
 */
using System;
using System.Text;
using System.Printing;
using EzioDll;
using System.Windows;
using BRADEVAN;
using BRIREREX;

namespace GARLALIX
{
	internal partial class LabelPrinterMgr
	{
		#region Build Nutri Facts Label

		/// <summary>
		/// Lays out the Nutrition Facts table in three columns. The first holds servings, serving
		/// size and calories; the next two are nutrient columns 294 dots wide, with amounts on the
		/// left and % DV right-aligned. A surrounding box and a footnote paragraph follow. Returns
		/// the box width, which depends only on the fixed offsets. With x = 0 the columns span
		/// 11–251, 272–566 and 587–881, and x2 is 893, so the result is 894 for any starting x.
		/// </summary>
		private static int BldGngNutriTableLand(StringBuilder builder, int x, ComboLabel label)
		{
			// The unshifted start is kept for the outer box and the footnote, which measure from
			// the left edge rather than from the 11-dot inset.
			int originalX = x;
			x += 11;        // margin needed to layout decent for 1.25" test container
			// The first column is 240 dots wide past the inset; rtMarg is both the right end of
			// its rules and the bound for its fit checks.
			int rtMarg = x + 240;
			builder.AppendLine(string.Format("ATD,{0},{1},47,45,0,0B,0,0,Nutrition", x, 4));
			builder.AppendLine(string.Format("ATD,{0},{1},47,45,0,0B,0,0,Facts", x, 51));
			builder.AppendLine(string.Format("Lo,{0},{1},{2},{3}", x, 110, rtMarg, 110));

			#region calculate servings limit

			string servings = label.Servings.Trim();        // remove any leading or trailing space(s)
			string toPrt;
			PrintFont fontData = new PrintFont("ATC", "27,27", "0");
			if (int.TryParse(servings, out int number))         // resultant value is 0 if false
			{
				// A pure integer picks the wording. Exactly 1, including input such as "01", gives
				// "1 serving" with no fit check. Any other integer, such as 0 or 12, becomes e.g.
				// "12 servings" and falls back to "** TOO LONG **" when wider than the column.
				switch (number)
				{
					case 1:
						toPrt = "1 serving";
						break;

					default:
						toPrt = servings + " servings";
						
						if (!FitsInPrtRange(fontData, x, rtMarg, toPrt))
						{
							toPrt = "** TOO LONG **";
						}
						break;
				}
			}
			else
			{
				// Blank input prints "0 servings". Other text is judged on its last
				// space-separated word, so "about 1" gives "about 1 serving", while "2.5" or "1 to
				// 2" gives the plural.
				if (string.IsNullOrWhiteSpace(servings))
					toPrt = "0 servings";
				else
				{
					string[] servIntChkSplit = servings.Split(' ');
					if (int.TryParse(servIntChkSplit[servIntChkSplit.Length - 1], out number) && number == 1)
					{
						toPrt = servings + " serving";
						if (!FitsInPrtRange(fontData, x, rtMarg, toPrt))
						{
							toPrt = "** TOO LONG **";
						}
					}
					else
					{
						toPrt = servings + " servings";
						if (!FitsInPrtRange(fontData, x, rtMarg, toPrt))
						{
							toPrt = "** TOO LONG **";
						}
					}
				}
			}
			// The servings text and its second line "per container" sit at y 113 and 143, just
			// below the rule at y 110.
			builder.AppendLine(string.Format("ATC,{0},{1},27,27,0,0,0,0,{2}", x, 113, toPrt));
			builder.AppendLine(string.Format("ATC,{0},{1},27,27,0,0,0,0,per container", x, 143));

			#endregion

			builder.AppendLine(string.Format("ATD,{0},{1},25,29,0,0,0,0,Serving size", x, 181));
			PrintFont servSizeFontData = new PrintFont("ATD", "25,29", "0");
			// Serving size is fit-checked on its trimmed text. Blank input prints "0" and overlong
			// text is replaced, keeping the line inside the 240-dot column.
			if (!string.IsNullOrWhiteSpace(label.ServingSize))
			{
				toPrt = label.ServingSize.Trim();
				if (FitsInPrtRange(servSizeFontData, x, rtMarg, toPrt))
				{
					BldStrLfAlign(builder, servSizeFontData, x, 212, label.ServingSize);
				}
				else
				{
					BldStrLfAlign(builder, servSizeFontData, x, 212, "** TOO LONG **");
				}
			}
			else
				BldStrLfAlign(builder, servSizeFontData, x, 212, "0");

			builder.AppendLine(string.Format("Lo,{0},{1},{2},{3}", x, 255, rtMarg, 255));
			BldStrLfAlign(builder, servSizeFontData, x, 261, "Calories");
			builder.AppendLine(string.Format("ATD,{0},{1},19,19,0,0,0,0,per serving", x, 290));
			if (!string.IsNullOrWhiteSpace(label.Calories))
			{
				var cal = label.Calories.Trim();
				// Up to three trimmed characters use the 60-size font at y 252; four or more
				// switch to a 50,50 font lowered to y 258. So "250" prints large and "1200"
				// smaller, both at x + 124 to the right of the Calories caption.
				if (cal.Length < 4)
				{
					BldStrLfAlign(builder, CONST.FONT_ATD60, x + 124, 252, label.Calories);
				}
				else
				{
					builder.AppendLine(string.Format("ATD,{0},{1},50,50,0,0,0,0,{2}", x + 124, 258, cal));
				}
			}
			else
				BldStrLfAlign(builder, CONST.FONT_ATD60, x + 124, 252, "0");

			// start the right hand column on the Nutrition Label
			x = rtMarg + 21;
			// The second column starts 21 dots past the first column's right edge and is 294 dots
			// wide; the third column repeats the same step.
			rtMarg = x + 294;

			PrintFont headerFontData = new PrintFont("ATD", "20,20", "0");
			BldStrLfAlign(builder, headerFontData, x, 10, "Amount/Serving");
			BldStrRtAlign(builder, headerFontData, rtMarg, 10, "% DV*");

			int y = 42;
			// Format arguments are evaluated left to right, so this rule runs from y 42 to y 47
			// and leaves y at 47. Each later "y += 40, rtMarg, y" form instead advances y first
			// and uses the new value for both ends.
			builder.AppendLine(string.Format("Lo,{0},{1},{2},{3}", x, y, rtMarg, y += 5));

			PrintFont nutrInfoFontData = new PrintFont("ATD", "22,22", "0");
			PrintFont subNutrInfoFontData = new PrintFont("ATC", "22,22", "0");
			string col1;
			string col2;
			int width;
			string toShow;

			col1 = !string.IsNullOrWhiteSpace(label.TotalFat) ? label.TotalFat.Trim() : "0";
			col2 = !string.IsNullOrWhiteSpace(label.TotalFatDV) ? label.TotalFatDV.Trim() : "0";
			// The label is drawn in the bold nutrient font. Its return value plus one space of the
			// sub font is taken as the x where the amount starts, so the figure follows the label
			// text.
			width = subNutrInfoFontData.spaceDots + BldStrLfAlign(builder, nutrInfoFontData, x, y + 3, "Total Fat");
			builder.AppendLine(string.Format("ATC,{0},{1},22,22,0,0,0,0,{2}g", width, y + 3, col1));
			BldStrRtAlign(builder, nutrInfoFontData, rtMarg, y + 3, col2 + "%");
			// Rows are 40 dots apart, with text 3 dots below each rule: Total Fat at 50, Saturated
			// Fat at 90, Trans Fat at 130, Cholesterol at 170 and Sodium at 210.
			builder.AppendLine(string.Format("Lo,{0},{1},{2},{3}", x, y += 40, rtMarg, y));

			col1 = !string.IsNullOrWhiteSpace(label.SatFat) ? label.SatFat.Trim() : "0";
			col2 = !string.IsNullOrWhiteSpace(label.SatFatDV) ? label.SatFatDV.Trim() : "0";
			// Sub-rows are indented 16 dots and carry label and amount in one string, but their %
			// DV still uses the bold font.
			BldStrLfAlign(builder, subNutrInfoFontData, x + 16, y + 3, "Saturated Fat " + col1 + "g");
			BldStrRtAlign(builder, nutrInfoFontData, rtMarg, y + 3, col2 + "%");
			builder.AppendLine(string.Format("Lo,{0},{1},{2},{3}", x, y += 40, rtMarg, y));

			col1 = !string.IsNullOrWhiteSpace(label.TransFat) ? label.TransFat.Trim() : "0";
			// Trans Fat has no % DV. "Trans" and "Fat {amount}g" are two separate text commands,
			// the second placed 63 dots further right.
			builder.AppendLine(string.Format("ATC,{0},{1},22,22,0,0T,0,0,Trans", x + 16, y + 3));
			builder.AppendLine(string.Format("ATC,{0},{1},22,22,0,0,0,0,Fat {2}g", x + 16 + 63, y + 3, col1));
			builder.AppendLine(string.Format("Lo,{0},{1},{2},{3}", x, y += 40, rtMarg, y));

			col1 = !string.IsNullOrWhiteSpace(label.Cholesterol) ? label.Cholesterol.Trim() : "0";
			col2 = !string.IsNullOrWhiteSpace(label.CholesDV) ? label.CholesDV.Trim() : "0";
			width = subNutrInfoFontData.spaceDots + BldStrLfAlign(builder, nutrInfoFontData, x, y + 3, "Cholesterol");
			builder.AppendLine(string.Format("ATC,{0},{1},22,22,0,0,0,0,{2}mg", width, y + 3, col1));
			BldStrRtAlign(builder, nutrInfoFontData, rtMarg, y + 3, col2 + "%");
			builder.AppendLine(string.Format("Lo,{0},{1},{2},{3}", x, y += 40, rtMarg, y));        // cholesterol line

			col1 = !string.IsNullOrWhiteSpace(label.Sodium) ? label.Sodium.Trim() : "0";
			col2 = !string.IsNullOrWhiteSpace(label.SodiumDV) ? label.SodiumDV.Trim() : "0";
			width = subNutrInfoFontData.spaceDots + BldStrLfAlign(builder, nutrInfoFontData, x, y + 3, "Sodium");
			builder.AppendLine(string.Format("ATC,{0},{1},22,22,0,0,0,0,{2}mg", width, y + 3, col1));
			BldStrRtAlign(builder, nutrInfoFontData, rtMarg, y + 3, col2 + "%");
			// Left-to-right evaluation again: y goes from 207 to 247 for the first end and 252 for
			// the second. This leaves a 5-dot step before the vitamin and mineral rows, which use
			// the plain font for both name and % DV.
			builder.AppendLine(string.Format("Lo,{0},{1},{2},{3}", x, y += 40, rtMarg, y += 5));      // sodium level

			col1 = !string.IsNullOrWhiteSpace(label.VitD) ? label.VitD.Trim() : "0";
			col2 = !string.IsNullOrWhiteSpace(label.VitDDV) ? label.VitDDV.Trim() : "0";
			BldStrLfAlign(builder, subNutrInfoFontData, x, y + 3, "Vitamin D " + col1 + "mcg");
			BldStrRtAlign(builder, subNutrInfoFontData, rtMarg, y + 3, col2 + "%");
			builder.AppendLine(string.Format("Lo,{0},{1},{2},{3}", x, y += 40, rtMarg, y));

			col1 = !string.IsNullOrWhiteSpace(label.Calcium) ? label.Calcium.Trim() : "0";
			col2 = !string.IsNullOrWhiteSpace(label.CalciumDV) ? label.CalciumDV.Trim() : "0";
			BldStrLfAlign(builder, subNutrInfoFontData, x, y + 3, "Calcium " + col1 + "mg");
			BldStrRtAlign(builder, subNutrInfoFontData, rtMarg, y + 3, col2 + "%");

			// second column finished

			x = rtMarg + 21;
			rtMarg = x + 294;

			BldStrLfAlign(builder, headerFontData, x, 10, "Amount/Serving");
			BldStrRtAlign(builder, headerFontData, rtMarg, 10, "% DV*");

			// y resets to 42 so the third column's rows line up with the second's, from Total
			// Carb. at 50 through Potassium at 295.
			y = 42;
			builder.AppendLine(string.Format("Lo,{0},{1},{2},{3}", x, y, rtMarg, y += 5));//nutri info line

			col1 = !string.IsNullOrWhiteSpace(label.TotalCarb) ? label.TotalCarb.Trim() : "0";
			col2 = !string.IsNullOrWhiteSpace(label.TotalCarbDV) ? label.TotalCarbDV.Trim() : "0";
			width = subNutrInfoFontData.spaceDots + BldStrLfAlign(builder, nutrInfoFontData, x, y + 3, "Total Carb.");
			builder.AppendLine(string.Format("ATC,{0},{1},22,22,0,0,0,0,{2}g", width, y + 3, col1));
			BldStrRtAlign(builder, nutrInfoFontData, rtMarg, y + 3, col2 + "%");
			builder.AppendLine(string.Format("Lo,{0},{1},{2},{3}", x, y += 40, rtMarg, y));                           // Tot Carb line

			col1 = !string.IsNullOrWhiteSpace(label.Fiber) ? label.Fiber.Trim() : "0";
			col2 = !string.IsNullOrWhiteSpace(label.FiberDV) ? label.FiberDV.Trim() : "0";
			BldStrLfAlign(builder, subNutrInfoFontData, x + 16, y + 3, "Dietary Fiber " + col1 + "g");
			BldStrRtAlign(builder, nutrInfoFontData, rtMarg, y + 3, col2 + "%");
			builder.AppendLine(string.Format("Lo,{0},{1},{2},{3}", x, y += 40, rtMarg, y));     // Diet. Fiber line

			col1 = !string.IsNullOrWhiteSpace(label.Sugars) ? label.Sugars.Trim() : "0";
			BldStrLfAlign(builder, subNutrInfoFontData, x + 16, y + 3, "Total Sugars " + col1 + "g");     // Tot Sugars
			// The rule under Total Sugars starts 27 dots in, matching the indent of the added
			// sugars line drawn below it.
			builder.AppendLine(string.Format("Lo,{0},{1},{2},{3}", x + 27, y += 40, rtMarg, y));    // Incl. line

			col1 = !string.IsNullOrWhiteSpace(label.AddSugars) ? label.AddSugars.Trim() : "0";
			col2 = !string.IsNullOrWhiteSpace(label.AddSugarsDV) ? label.AddSugarsDV.Trim() : "0";
			string addedSugarsText = "Incl. " + col1 + "g Added Sugars";
			// Font size shrinks as the amount grows. A one-character amount uses 21,23. Two
			// characters with a DV under three characters use 20,22, one dot lower. Anything else
			// uses 18,22, and a DV of four or more characters also drops to the 20-size font two
			// dots lower. For example, "12" with "24" takes the middle branch, and "12" with "100"
			// the last one with the normal DV font.
			if (col1.Length == 1)
			{
				builder.AppendLine(string.Format("ATC,{0},{1},21,23,0,0,0,0,{2}", x + 27, y + 3, addedSugarsText));
				BldStrRtAlign(builder, nutrInfoFontData, rtMarg, y + 3, col2 + "%");
			}
			else if (col1.Length == 2 && col2.Length < 3)
			{
				builder.AppendLine(string.Format("ATC,{0},{1},20,22,0,0,0,0,{2}", x + 27, y + 3 + 1, addedSugarsText));
				BldStrRtAlign(builder, nutrInfoFontData, rtMarg, y + 3, col2 + "%");
			}
			else
			{
				builder.AppendLine(string.Format("ATC,{0},{1},18,22,0,0,0,0,{2}", x + 27, y + 3 + 1, addedSugarsText));
				if (col2.Length < 4)
					BldStrRtAlign(builder, nutrInfoFontData, rtMarg, y + 3, col2 + "%");
				else
					BldStrRtAlign(builder, CONST.FONT_ATD20, rtMarg, y + 3 + 2, col2 + "%");
			}
			builder.AppendLine(string.Format("Lo,{0},{1},{2},{3}", x, y += 40, rtMarg, y));

			col1 = !string.IsNullOrWhiteSpace(label.Protein) ? label.Protein.Trim() : "0";
			// Protein, like Trans Fat and Total Sugars, prints an amount but no % DV.
			width = subNutrInfoFontData.spaceDots + BldStrLfAlign(builder, nutrInfoFontData, x, y + 3, "Protein");
			builder.AppendLine(string.Format("ATC,{0},{1},22,22,0,0,0,0,{2}g", width, y + 3, col1));// protein level
			builder.AppendLine(string.Format("Lo,{0},{1},{2},{3}", x, y += 40, rtMarg, y += 5));

			col1 = !string.IsNullOrWhiteSpace(label.Iron) ? label.Iron.Trim() : "0";
			col2 = !string.IsNullOrWhiteSpace(label.IronDV) ? label.IronDV.Trim() : "0";
			BldStrLfAlign(builder, subNutrInfoFontData, x, y + 3, "Iron " + col1 + "mg");
			BldStrRtAlign(builder, subNutrInfoFontData, rtMarg, y + 3, col2 + "%");
			builder.AppendLine(string.Format("Lo,{0},{1},{2},{3}", x, y += 40, rtMarg, y));

			col1 = !string.IsNullOrWhiteSpace(label.Potassium) ? label.Potassium.Trim() : "0";
			col2 = !string.IsNullOrWhiteSpace(label.PotassiumDV) ? label.PotassiumDV.Trim() : "0";
			BldStrLfAlign(builder, subNutrInfoFontData, x, y + 3, "Potassium " + col1 + "mg");
			BldStrRtAlign(builder, subNutrInfoFontData, rtMarg, y + 3, col2 + "%");

			// third column finished

			int x2 = rtMarg + 11 + 1;
			// x2 lies 12 dots past the third column's right margin, and the width is counted
			// inclusively from the unshifted start.
			int tableWidth = x2 - originalX + 1;
			// The box spans y 7 to 394, from the unshifted start to x2.
			builder.AppendLine(string.Format("R{0},{1},{2},{3},3,3", originalX, 7, x2, 394));

			int yAdj1 = 0, yAdj2 = 0, yAdj3 = 0, yAdj4 = 0;
			const int lfCol = 70;
			// After Potassium, y moves to 332 and then 337, so this rule sits under the last rows
			// of the nutrient columns. It starts 11 dots in and ends at the third column's right
			// margin.
			builder.AppendLine(string.Format("Lo,{0},{1},{2},{3}", originalX + 11, y += 40, rtMarg, y += 5));
			// The asterisk goes 11 dots left of the footnote text, which starts 70 dots in from
			// the table edge and stops 70 dots short of x2.
			BldStrLfAlign(builder, CONST.FONT_ATC20, originalX + lfCol - 11, y + 2, "*");

			string str = "The % Daily Value (DV) tells you how much a nutrient in a serving of food contributes to a daily diet. 2,000 calories a day is used for general nutrition advice. ";
			// The four adjust counters are local zeros, so the footnote wraps without line
			// adjustments; only the table width goes back to the caller.
			BldStrMultiLine(builder, TextAlign.DisplayLeft, CONST.FONT_ATC20, originalX + lfCol, x2 - lfCol, y + 2, str, ref yAdj1, ref yAdj2, ref yAdj3, ref yAdj4, out int totAdjCnt);
			return tableWidth;
		}

		#endregion

		#region Build GnG (Generic and Nutri) Tail

		/// <summary>
		/// Prints the optional paragraphs in a fixed order: ingredients, warning, weight,
		/// instructions, footnote, then the configured location. Each present section starts at the
		/// yPos returned by the previous one, plus CONST.HEIGHT_NEXT_PARA and that section's
		/// GetLineHeightAdj value; blank sections add nothing. Returns the y below the last
		/// section, and totalAdjCnt sums the counts each call reports.
		/// </summary>
		private static int BldGngTail(StringBuilder builder, int yPos, ComboLabel label, int lfMarg, int rtMarg, out int totalAdjCnt, int adjNl1 = 0, int adjNl2 = 0, int adjNl3 = 0, int adjNl4 = 0)
		{
			totalAdjCnt = 0;
			// In portrait the count starts at 1 and the counters are consumed as a chain. Each
			// positive counter loses one and adds one to yPos, but the chain stops at the first
			// zero. With 2, 1, 0, 3 the counters become 1, 0, 0, 3 and yPos grows by 2. Landscape
			// skips this step.
			if (!label.IsLandscape)
			{
				totalAdjCnt += 1;
				if (adjNl1 > 0)
				{
					adjNl1--;
					yPos++;

					if (adjNl2 > 0)
					{
						adjNl2--;
						yPos++;

						if (adjNl3 > 0)
						{
							adjNl3--;
							yPos++;

							if (adjNl4 > 0)
							{
								adjNl4--;
								yPos++;
							}
						}
					}
				}
			}
			if (!string.IsNullOrWhiteSpace(label.Ingredients))
			{
				// The counters go by ref, so whatever each call consumes is no longer there for
				// the later sections.
				yPos = BldStrMultiLine(builder, label.IngAlign, label.IngLgFont ? CONST.FONT_AB : CONST.FONT_AA, lfMarg, rtMarg, yPos, label.Ingredients, ref adjNl1, ref adjNl2, ref adjNl3, ref adjNl4, out int adjCnt);
				yPos += CONST.HEIGHT_NEXT_PARA + GetLineHeightAdj(label, GngFontProp.Ingredients);
				totalAdjCnt += adjCnt;
			}
			if (!string.IsNullOrWhiteSpace(label.Warning))
			{
				PrintFont font;
				// The test-container format uses the smaller AA/AB pair for warning and weight;
				// other formats use AB for normal text and the ATD22 font for bold.
				if (label.NutriFormat == NutriFactsFormat.TestContainer)
				{
					font = label.WarningBold ? CONST.FONT_AB : CONST.FONT_AA;
				}
				else
				{
					font = label.WarningBold ? CONST.FONT_ATD22 : CONST.FONT_AB;
				}
				yPos = BldStrMultiLine(builder, label.WarningAlign, font, lfMarg, rtMarg, yPos, label.Warning, ref adjNl1, ref adjNl2, ref adjNl3, ref adjNl4, out int adjCnt);
				yPos += CONST.HEIGHT_NEXT_PARA + GetLineHeightAdj(label, GngFontProp.Warning);
				totalAdjCnt += adjCnt;
			}
			if (!string.IsNullOrWhiteSpace(label.Weight))
			{
				PrintFont font;
				if (label.NutriFormat == NutriFactsFormat.TestContainer)
				{
					font = label.WeightBold ? CONST.FONT_AB : CONST.FONT_AA;
				}
				else
				{
					font = label.WeightBold ? CONST.FONT_ATD22 : CONST.FONT_AB;
				}
				yPos = BldStrMultiLine(builder, label.WeightAlign, font, lfMarg, rtMarg, yPos, label.Weight, ref adjNl1, ref adjNl2, ref adjNl3, ref adjNl4, out int adjCnt);
				yPos += CONST.HEIGHT_NEXT_PARA + GetLineHeightAdj(label, GngFontProp.Weight);
				totalAdjCnt += adjCnt;
			}
			if (!string.IsNullOrWhiteSpace(label.Instructions))
			{
				yPos = BldStrMultiLine(builder, label.InstAlign, label.InstLgFont ? CONST.FONT_AB : CONST.FONT_AA, lfMarg, rtMarg, yPos, label.Instructions, ref adjNl1, ref adjNl2, ref adjNl3, ref adjNl4, out int adjCnt);
				yPos += CONST.HEIGHT_NEXT_PARA + GetLineHeightAdj(label, GngFontProp.Instructions);
				totalAdjCnt += adjCnt;
			}
			if (!string.IsNullOrWhiteSpace(label.Footnote))
			{
				PrintFont font;
				if (label.NutriFormat == NutriFactsFormat.TestContainer)
				{
					font = CONST.FONT_AA;
				}
				else
				{
					font = CONST.FONT_AB;
				}
				yPos = BldStrMultiLine(builder, label.FootnoteAlign, font, lfMarg, rtMarg, yPos, label.Footnote, ref adjNl1, ref adjNl2, ref adjNl3, ref adjNl4, out int adjCnt);
				yPos += CONST.HEIGHT_NEXT_PARA + GetLineHeightAdj(label, GngFontProp.Footnote);
				totalAdjCnt += adjCnt;
			}
			if (label.InclLocAddress)
			{
				// Location is printed only when at least one of the three configured fields is
				// non-blank, so BldLocationInfo is reached only with some configured text.
				if (!string.IsNullOrWhiteSpace(Repository.Instance.Configuration.Location) || !string.IsNullOrWhiteSpace(Repository.Instance.Configuration.Address1) ||
					!string.IsNullOrWhiteSpace(Repository.Instance.Configuration.Address2)
				)
				{
					PrintFont font = CONST.FONT_AB;
					// Format2 and the test container take the smaller AA font; all other formats
					// use AB.
					if (label.NutriFormat == NutriFactsFormat.Format2 || label.NutriFormat == NutriFactsFormat.TestContainer)
					{
						font = CONST.FONT_AA;
					}
					yPos = BldLocationInfo(builder, yPos, font, lfMarg, rtMarg, ref adjNl1, ref adjNl2, ref adjNl3, ref adjNl4, out int adjCnt);
					totalAdjCnt += adjCnt;
				}
			}
			return yPos;
		}
		/// <summary>
		/// Prints the configured location and two address lines centered, joined with ", " onto as
		/// few lines as the width allows, and returns the y after one paragraph gap. Each field
		/// becomes "" when blank and is trimmed otherwise, so later checks test only Length.
		/// </summary>
		private static int BldLocationInfo(StringBuilder builder, int yPos, PrintFont font, int lfMarg, int rtMarg, ref int adjNl1, ref int adjNl2, ref int adjNl3, ref int adjNl4, out int totalAdjCnt)
		{
			totalAdjCnt = 0;
			string locInfo;
			string loc = Repository.Instance.Configuration.Location.ToAscii("?");
			string add1 = Repository.Instance.Configuration.Address1.ToAscii("?");
			string add2 = Repository.Instance.Configuration.Address2.ToAscii("?");
			loc = string.IsNullOrWhiteSpace(loc) ? "" : loc.Trim();
			add1 = string.IsNullOrWhiteSpace(add1) ? "" : add1.Trim();
			add2 = string.IsNullOrWhiteSpace(add2) ? "" : add2.Trim();
			if (loc.Length > 0)
			{
				if (FitsInPrtRange(font, lfMarg, rtMarg, loc))      // then loc will be printed on 1 line
				{
					// The join takes only the non-empty parts. For example, location "Cafe" with
					// add1 "Suite 4" and a blank add2 gives "Cafe, Suite 4".
					if (add1.Length > 0 && add2.Length > 0)
					{
						locInfo = loc + ", " + add1 + ", " + add2;
					}
					else if (add1.Length > 0)
					{
						locInfo = loc + ", " + add1;
					}
					else if (add2.Length > 0)
					{
						locInfo = loc + ", " + add2;
					}
					else
					{
						locInfo = loc;
					}
					if (FitsInPrtRange(font, lfMarg, rtMarg, locInfo))   // just one line with all on it
					{
						yPos = BldStrMultiLine(builder, TextAlign.DisplayCenter, font, lfMarg, rtMarg, yPos, locInfo, ref adjNl1, ref adjNl2, ref adjNl3, ref adjNl4, out int adjCnt);
						totalAdjCnt += adjCnt;
					}
					else
					{
						// Too wide as one line, so loc goes alone on its own line and the
						// addresses follow below it.
						yPos = BldStrMultiLine(builder, TextAlign.DisplayCenter, font, lfMarg, rtMarg, yPos, loc, ref adjNl1, ref adjNl2, ref adjNl3, ref adjNl4, out int adjCnt);
						totalAdjCnt += adjCnt;
						// Empty strings measure zero dots and so count as fitting. When both
						// addresses fit alone, they share one line if the joined text fits, or
						// else get a line each. Otherwise the non-empty addresses are handed to
						// BldStrMultiLine to wrap.
						if (FitsInPrtRange(font, lfMarg, rtMarg, add1) && FitsInPrtRange(font, lfMarg, rtMarg, add2))
						{
							locInfo = add1 + ", " + add2;
							if (FitsInPrtRange(font, lfMarg, rtMarg, locInfo))
							{
								yPos = BldStrMultiLine(builder, TextAlign.DisplayCenter, font, lfMarg, rtMarg, yPos, locInfo, ref adjNl1, ref adjNl2, ref adjNl3, ref adjNl4, out adjCnt);
								totalAdjCnt += adjCnt;
							}
							else
							{
								yPos = BldStrMultiLine(builder, TextAlign.DisplayCenter, font, lfMarg, rtMarg, yPos, add1, ref adjNl1, ref adjNl2, ref adjNl3, ref adjNl4, out adjCnt);
								totalAdjCnt += adjCnt;
								yPos = BldStrMultiLine(builder, TextAlign.DisplayCenter, font, lfMarg, rtMarg, yPos, add2, ref adjNl1, ref adjNl2, ref adjNl3, ref adjNl4, out adjCnt);
								totalAdjCnt += adjCnt;
							}

						}
						else
						{
							if (add1.Length > 0 && add2.Length > 0)
							{
								locInfo = add1 + ", " + add2;
								yPos = BldStrMultiLine(builder, TextAlign.DisplayCenter, font, lfMarg, rtMarg, yPos, locInfo, ref adjNl1, ref adjNl2, ref adjNl3, ref adjNl4, out adjCnt);
								totalAdjCnt += adjCnt;
							}
							else if (add1.Length > 0)
							{
								yPos = BldStrMultiLine(builder, TextAlign.DisplayCenter, font, lfMarg, rtMarg, yPos, add1, ref adjNl1, ref adjNl2, ref adjNl3, ref adjNl4, out adjCnt);
								totalAdjCnt += adjCnt;
							}
							else if (add2.Length > 0)
							{
								yPos = BldStrMultiLine(builder, TextAlign.DisplayCenter, font, lfMarg, rtMarg, yPos, add2, ref adjNl1, ref adjNl2, ref adjNl3, ref adjNl4, out adjCnt);
								totalAdjCnt += adjCnt;
							}
						}
					}
				}
				else
				{
					// When loc alone is too wide, everything is joined into one string and
					// BldStrMultiLine wraps it.
					if (add1.Length > 0 && add2.Length > 0)
					{
						locInfo = loc + ", " + add1 + ", " + add2;
					}
					else if (add1.Length > 0)
					{
						locInfo = loc + ", " + add1;
					}
					else if (add2.Length > 0)
					{
						locInfo = loc + ", " + add2;
					}
					else
					{
						locInfo = loc;
					}
					yPos = BldStrMultiLine(builder, TextAlign.DisplayCenter, font, lfMarg, rtMarg, yPos, locInfo, ref adjNl1, ref adjNl2, ref adjNl3, ref adjNl4, out int adjCnt);
					totalAdjCnt += adjCnt;
				}
			}
			else
			{
				// With no location, the addresses are joined or printed alone. The last branch
				// prints add2 and is reached only when add1 is empty.
				if (add1.Length > 0 && add2.Length > 0)
				{
					locInfo = add1 + ", " + add2;
					yPos = BldStrMultiLine(builder, TextAlign.DisplayCenter, font, lfMarg, rtMarg, yPos, locInfo, ref adjNl1, ref adjNl2, ref adjNl3, ref adjNl4, out int adjCnt);
					totalAdjCnt += adjCnt;
				}
				else if (add1.Length > 0)
				{
					yPos = BldStrMultiLine(builder, TextAlign.DisplayCenter, font, lfMarg, rtMarg, yPos, add1, ref adjNl1, ref adjNl2, ref adjNl3, ref adjNl4, out int adjCnt);
					totalAdjCnt += adjCnt;
				}
				else
				{
					yPos = BldStrMultiLine(builder, TextAlign.DisplayCenter, font, lfMarg, rtMarg, yPos, add2, ref adjNl1, ref adjNl2, ref adjNl3, ref adjNl4, out int adjCnt);
					totalAdjCnt += adjCnt;
				}
			}
			// A single paragraph gap follows the block; unlike the other tail sections, no
			// GetLineHeightAdj term is added here.
			yPos += CONST.HEIGHT_NEXT_PARA;
			return yPos;
		}
		#endregion

		#region Labels stuff

		/// <summary>
		/// Opens a port by USB type when usbId is null, otherwise the port identified by usbId.
		/// </summary>
		internal static void ConnectPrinter(string usbId = null)
		{
			if (usbId == null)
			{
				Printer.Open(PortType.USB);
			}
			else
			{
				Printer.Open(usbId);
			}
		}
		internal static void DisconnectPrinter()
		{
			Printer.Close();
		}
		/// <summary>
		/// Each command gets its own connection: the printer is opened, the whole string is sent in
		/// one call, and the port is closed again. printerName is passed on as the USB id.
		/// </summary>
		internal static void SendPrtCmd(string cmd, string printerName = null)
		{
			ConnectPrinter(printerName);
			EzioDll.EZioApi.sendcommand(cmd);
			DisconnectPrinter();
		}
		#region Print Font Metrics

		/// <summary>
		/// Estimates printed width in dots by adding each character's entry from a width table
		/// chosen by font code and, for the scalable fonts, by size. For every table except AA, AB
		/// and AD, the total drops by one dot per gap between characters, so three characters whose
		/// widths add to 30 measure 28. A null or empty string, or a font whose code or size
		/// matches no branch, measures 0.
		/// </summary>
		private static int SumOfDots(PrintFont font, string str)
		{
			if (str == null || str.Length == 0) return 0;
			int sum = 0;
			if (font.code == CONST.FONT_AA.code)
			{
				foreach (char c in str)
				{
					sum += AaWidth.Width[c];
				}
			}
			else if (font.code == CONST.FONT_AB.code)
			{
				foreach (char c in str)
				{
					sum += AbWidth.Width[c];
				}
			}
			else if (font.code == CONST.FONT_AD.code)
			{
				foreach (char c in str)
				{
					sum += AdWidth.Width[c];
				}
			}
			else if (font.code == CONST.FONT_ATB40B.code)
			{
				if (font.size == CONST.FONT_ATB40B.size)
				{
					foreach (char c in str)
					{
						sum += Atb40bWidth.Width[c];
					}
					sum -= str.Length - 1;      // print looks 1 dot space little larger than the added up dot data
				}
				else if (font.size == CONST.FONT_ATB19.size)
				{
					foreach (char c in str)
					{
						sum += Atb19Width.Width[c];
					}
					sum -= str.Length - 1;      // print looks 1 dot space little larger than the added up dot data
				}
			}
			else if (font.code == CONST.FONT_ATD22.code)
			{
				if (font.size == CONST.FONT_ATD2529.size)
				{
					foreach (char c in str)
					{
						sum += Atd2529Width.Width[c];
					}
					sum -= str.Length - 1;      // print looks 1 dot space little larger than the added up dot data
				}
				else if (font.size == "22,22")
				{
					foreach (char c in str)
					{
						sum += Atd22Width.Width[c];
					}
					sum -= str.Length - 1;      // print looks 1 dot space little larger than the added up dot data
				}
				else if (font.size == CONST.FONT_ATD27.size)
				{
					foreach (char c in str)
					{
						sum += Atd27Width.Width[c];
					}
					sum -= str.Length - 1;      // print looks 1 dot space little larger than the added up dot data
				}
				else if (font.size == CONST.FONT_ATD60.size)
				{
					foreach (char c in str)
					{
						sum += Atd60Width.Width[c];
					}
					sum -= str.Length - 1;      // print looks 1 dot space little larger than the added up dot data
				}
				else if (font.size == CONST.FONT_ATD20.size)
				{
					foreach (char c in str)
					{
						sum += Atd20Width.Width[c];
					}
					sum -= str.Length - 1;      // print looks 1 dot space little larger than the added up dot data
				}
			}
			else if (font.code == CONST.FONT_ATC22.code)
			{
				if (font.size == CONST.FONT_ATC22.size)
				{
					foreach (char c in str)
					{
						sum += Atc22Width.Width[c];
					}
					sum -= str.Length - 1;      // print looks 1 dot space little larger than the added up dot data
				}
				else if (font.size == CONST.FONT_ATC27.size)
				{
					foreach (char c in str)
					{
						sum += Atc27Width.Width[c];
					}
					sum -= str.Length - 1;      // print looks 1 dot space little larger than the added up dot data

				}
				else if (font.size == CONST.FONT_ATC20.size)
				{
					foreach (char c in str)
					{
						sum += Atc20Width.Width[c];
					}
					sum -= str.Length - 1;      // print looks 1 dot space little larger than the added up dot data
				}
			}
			else if (font.code == CONST.FONT_ATA18.code)                      // this really isn't proportional like ATC & ATD are AFAICT
			{
				foreach (char c in str)
				{
					sum += Ata18Width.Width[c];
				}
				sum -= str.Length - 1;          // print looks 1 dot space little larger than the added up dot data
			}
			return sum;
		}
		/// <summary>
		/// Text fits when its measured width is at most the inclusive span rtMarg - lfMarg + 1;
		/// with margins 11 and 251 that allows 241 dots. A negative left margin, or one not left of
		/// the right margin, never fits. A font that measures 0 always fits a valid span.
		/// </summary>
		private static bool FitsInPrtRange(PrintFont font, int lfMarg, int rtMarg, string str)
		{
			if (lfMarg < 0 || lfMarg >= rtMarg) return false;
			if (SumOfDots(font, str) <= rtMarg - lfMarg + 1) return true;
			return false;
		}

		#endregion Print Font Metrics
		#region Print Utilities

		#region Print Command Utilities

		/// <summary>
		/// Keeps an explicit focus. For None it picks by shelf life: any months, more than 6 days
		/// or at least 168 hours give Days; then any days or 24 or more hours give Day; then any
		/// hours give Hours. For example, LifeDays 3 gives Day, LifeHours 12 gives Hours and
		/// LifeHours 200 gives Days.
		/// </summary>
		private static UseByFocus ResolvePrepFocus(PntLabel label)
		{
			UseByFocus focus = label.UseByFocus;
			if (focus == UseByFocus.None)
			{
				if (label.LifeMonths > 0 || label.LifeDays > 6 || label.LifeHours > (7 * 24) - 1)
					focus = UseByFocus.Days;
				else if (label.LifeDays > 0 || label.LifeHours > 23)
					focus = UseByFocus.Day;
				else if (label.LifeHours > 0)
					focus = UseByFocus.Hours;
				else
					focus = UseByFocus.Day;         // logic error because hours == 0 probably
			}
			return focus;
		}

		// a lot easier to compute provider/date/time/etc adjustment to line count if can measure one font delta
		private static int GetLineAdj(PrintFont fromFont, PrintFont toFont)
		{
			// Only two source fonts are mapped. The 22,22 ATD22 font maps to itself (1), to AB (2)
			// or to AA (5), and AB maps to AA (3); every other pairing gives 0.
			int lineAdj = 0;
			if (fromFont.code == CONST.FONT_ATD22.code && fromFont.size == "22,22")
			{
				if (toFont.code == CONST.FONT_ATD22.code && toFont.size == "22,22")
				{
					lineAdj = 1;
				}
				else if (toFont.code == CONST.FONT_AB.code)
				{
					lineAdj = 2;
				}
				else if (toFont.code == CONST.FONT_AA.code)
				{
					lineAdj = 5;
				}
			}
			else if (fromFont.code == CONST.FONT_AB.code && toFont.code == CONST.FONT_AA.code)
			{
				lineAdj = 3;
			}

            return lineAdj;
		}

		#endregion
		#endregion
		#endregion
	}
}
