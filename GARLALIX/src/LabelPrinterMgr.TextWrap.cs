using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using BRADEVAN;

namespace GARLALIX
{
	internal partial class LabelPrinterMgr
	{
		/// <summary>
		/// Lays out one block of text and returns the y of the line after it. Each emitted line,
		/// blank or not, adds one to adjCnt and may add up to four dots from the yAdj budgets.
		/// </summary>
		private static int BldStrMultiLine(StringBuilder builder, TextAlign align, PrintFont font, int xLeft, int xRight, int yStart, string strSource, ref int yAdj1, ref int yAdj2, ref int yAdj3, ref int yAdj4, out int adjCnt)
		{
			adjCnt = 0;

			int yNext = yStart;

			//-1- Reject any empty string
			if (String.IsNullOrEmpty(strSource)) 
			{
				// A null or empty source emits nothing, leaves adjCnt at 0 and returns yStart
				// unchanged.
				return yNext;
			}

			//-2- Split up into individual lines, so multi-line strings will be broken into sentences
			string[] sentences = strSource.Split(new String[] { "\r\n" }, StringSplitOptions.None);

			//-3- Word wrap setup
			string newStr, remains;
			int wideNow, wideProposed;
			// The edges are inclusive. For example, xLeft=10 and xRight=209 give a print region of
			// 200 dots.
			int printRegion = xRight - xLeft + 1;
			// The width of one blank is measured once and used for every fit test that joins a
			// word to the line.
			int blankDotSum = LabelPrinterMgr.SumOfDots(font, " ");

			//-4- Scan sentences
			foreach (string sentence in sentences) 
			{
				//-a- Process blank lines differently
				if (String.IsNullOrWhiteSpace(sentence)) 
				{
					// Blank lines advance the full line height only for FONT_ATB40B. Every other
					// font advances a fixed 9 dots, whatever its lineHeight.
					if (font == CONST.FONT_ATB40B)
					{
						yNext += (font.lineHeight);
					}
					else
					{
						yNext += CONST.HEIGHT_NEXT_PARA;
					}

					// A blank line still counts as a line and still spends the yAdj budgets, so
					// spacing stays in step with printed lines.
					adjCnt++;

					if (yAdj1 > 0)
					{
						yAdj1--;
						yNext++;
						if (yAdj2 > 0)
						{
							yAdj2--;
							yNext++;
							if (yAdj3 > 0)
							{
								yAdj3--;
								yNext++;
								if (yAdj4 > 0)
								{
									yAdj4--;
									yNext++;
								}
							}
						}
					}
				}
				//-b- Not a blank line: start scanning words
				else 
				{
					// Repeated spaces produce empty words. An empty word at the start of a line
					// leaves remains empty, so the next word still starts the line.
					string[] words = sentence.Split(new Char[] { ' ' });
					remains = String.Empty;
					wideNow = 0;

					foreach (string word in words) 
					{
						//-i- First word in new line: be aware that a single word can be wider than a line by itself
						if (remains.Length == 0) 
						{
							remains = word;
							wideNow = SumOfDots(font, remains);

							//-(1)- What was just concatenated to the remains violated printable region
							if (wideNow > printRegion) 
							{
								//-[a]- Try to hyphenate -- perhaps only a few letters were wider than the print area
								int pos = remains.IndexOf("-");

								//-[b]- Proper hyphenated word -- cannot just split between any letters
								if (pos >= 0 && pos < (remains.Length - 1)) 
								{
									// Only the first hyphen is used. Any later hyphens stay in the
									// rear segment and are not split on again.
									string rearSegment = remains.Substring(pos + 1);
									// Remove(pos + 1) keeps the hyphen on the front segment. For
									// example, "ab-cd" becomes "ab-" and "cd".
									string frontSegment = remains.Remove(pos + 1);

									//-[c]- See if the front segment will fit
									int dotsFrontSeg = SumOfDots(font, frontSegment);

									//-<1>- Still won't fit!
									if (dotsFrontSeg > printRegion)
									{
										string nwString = String.Empty;
										string rawString = frontSegment;

										//-[d]- Scan out the explicit letters until just before width exceeded
										for (int i = 0; i < rawString.Length; i++) 
										{
											//-A- Adding this letter is OK, keep going
											if (LabelPrinterMgr.SumOfDots(font, nwString + rawString[i]) <= printRegion) 
											{
												nwString += rawString[i];
											}
											//-B- Adding this letter will blow out the print area
											else 
											{
												//-1- Submit to printing module as is for now...
												LabelPrinterMgr.BldStr(builder, align, font, xLeft, xRight, yNext, nwString);
												yNext += font.lineHeight;

												//-2- Counter for vertical adjustment
												adjCnt++;
												if (yAdj1 > 0)
												{
													yAdj1--;
													yNext++;
													if (yAdj2 > 0)
													{
														yAdj2--;
														yNext++;
														if (yAdj3 > 0)
														{
															yAdj3--;
															yNext++;
															if (yAdj4 > 0)
															{
																yAdj4--;
																yNext++;
															}
														}
													}
												}

												//-3- Start anew from this letter onward
												nwString = rawString[i].ToString();
											}
										}

										//-[e]- Leftover string before the hyphen, submit as is for now
										LabelPrinterMgr.BldStr(builder, align, font, xLeft, xRight, yNext, nwString);
										yNext += font.lineHeight;

										//-[f]- Counter for vertical adjustment
										adjCnt++;
										if (yAdj1 > 0)
										{
											yAdj1--;
											yNext++;
											if (yAdj2 > 0)
											{
												yAdj2--;
												yNext++;
												if (yAdj3 > 0)
												{
													yAdj3--;
													yNext++;
													if (yAdj4 > 0)
													{
														yAdj4--;
														yNext++;
													}
												}
											}
										}
									}
									//-<2>- Just need to submit the front segment
									else 
									{
										//-[d]- Submit to printing module as is for now...
										LabelPrinterMgr.BldStr(builder, align, font, xLeft, xRight, yNext, frontSegment);
										yNext += font.lineHeight;

										//-[e]- Counter for vertical adjustment
										adjCnt++;
										if (yAdj1 > 0)
										{
											yAdj1--;
											yNext++;
											if (yAdj2 > 0)
											{
												yAdj2--;
												yNext++;
												if (yAdj3 > 0)
												{
													yAdj3--;
													yNext++;
													if (yAdj4 > 0)
													{
														yAdj4--;
														yNext++;
													}
												}
											}
										}
									}

									//-[g]- Now attempt begin concatenating rear segment as first word of new line part 2
									remains = rearSegment;
									wideNow = SumOfDots(font, remains);


									//-[h]- Still won't fit!
									if (wideNow > printRegion)
									{
										//-A- Scan out the explicit letters until just before width exceeded
										string nwString = String.Empty;
										string rawString = rearSegment;
										for (int i = 0; i < rawString.Length; i++)
										{
											//-a- Adding this letter is OK, keep going
											if (LabelPrinterMgr.SumOfDots(font, nwString + rawString[i]) <= printRegion)
											{
												nwString += rawString[i];
											}
											//-b- Adding this letter will blow out the print area
											else
											{
												//-1- Submit to printing module as is for now...
												LabelPrinterMgr.BldStr(builder, align, font, xLeft, xRight, yNext, nwString);
												yNext += font.lineHeight;

												//-2- Counter for vertical adjustment
												adjCnt++;
												if (yAdj1 > 0)
												{
													yAdj1--;
													yNext++;
													if (yAdj2 > 0)
													{
														yAdj2--;
														yNext++;
														if (yAdj3 > 0)
														{
															yAdj3--;
															yNext++;
															if (yAdj4 > 0)
															{
																yAdj4--;
																yNext++;
															}
														}
													}
												}

												//-3- Start anew from this letter onward
												nwString = rawString[i].ToString();
											}
										}

										//-B- Leftover string after the hyphen, submit as is for now
										LabelPrinterMgr.BldStr(builder, align, font, xLeft, xRight, yNext, nwString);
										yNext += font.lineHeight;

										//-C- Counter for vertical adjustment
										adjCnt++;
										if (yAdj1 > 0)
										{
											yAdj1--;
											yNext++;
											if (yAdj2 > 0)
											{
												yAdj2--;
												yNext++;
												if (yAdj3 > 0)
												{
													yAdj3--;
													yNext++;
													if (yAdj4 > 0)
													{
														yAdj4--;
														yNext++;
													}
												}
											}
										}

										//-D- Prepare to clear
										remains = String.Empty;
										wideNow = 0;
									}
								}
								//-[i]- Un-hypenated word
								else 
								{
									//-[a]- Scan out the explicit letters until just before width exceeded
									string nwString = String.Empty;
									string rawString = remains;
									for (int i = 0; i < rawString.Length; i++)
									{
										//-i- Adding this letter is OK, keep going
										if (LabelPrinterMgr.SumOfDots(font, nwString + rawString[i]) <= printRegion)
										{
											nwString += rawString[i];
										}
										//-ii- Adding this letter will blow out the print area
										else
										{
											//-(1)- Submit to printing module as is for now...
											LabelPrinterMgr.BldStr(builder, align, font, xLeft, xRight, yNext, nwString);
											yNext += font.lineHeight;

											//-(2)- Counter for vertical adjustment
											adjCnt++;
											if (yAdj1 > 0)
											{
												yAdj1--;
												yNext++;
												if (yAdj2 > 0)
												{
													yAdj2--;
													yNext++;
													if (yAdj3 > 0)
													{
														yAdj3--;
														yNext++;
														if (yAdj4 > 0)
														{
															yAdj4--;
															yNext++;
														}
													}
												}
											}

											//-(3)- Start anew from this letter onward
											nwString = rawString[i].ToString();
										}
									}

									//-[b]- Leftover string, submit as is for now
									LabelPrinterMgr.BldStr(builder, align, font, xLeft, xRight, yNext, nwString);
									yNext += font.lineHeight;

									//-[c]- Counter for vertical adjustment
									adjCnt++;
									if (yAdj1 > 0)
									{
										yAdj1--;
										yNext++;
										if (yAdj2 > 0)
										{
											yAdj2--;
											yNext++;
											if (yAdj3 > 0)
											{
												yAdj3--;
												yNext++;
												if (yAdj4 > 0)
												{
													yAdj4--;
													yNext++;
												}
											}
										}
									}

									//-[d]- Prepare to clear
									remains = String.Empty;
									wideNow = 0;
								}
							}
						}
						//-iii- Processing second or later words in the line
						else 
						{
							//-i- Get the width of the new word alone
							wideProposed = LabelPrinterMgr.SumOfDots(font, word);

							//-ii- If adding this word does not blow out the print width, concatenate to the line, move on
							if (wideNow + blankDotSum + wideProposed <= printRegion) 
							{
								remains += (" " + word);
								// After joining, the width is measured again on the whole string
								// rather than summed.
								wideNow = LabelPrinterMgr.SumOfDots(font, remains);
							}
							//-iv- Adding this word will blow out the print area: submit the accumulated line as is, then adjust position pointer
							else 
							{
								//-A- Check the last word in the concatenated string before continuing
								int pos = word.IndexOf("-");

								//-B- Found the hyphen for the last word
								if (pos >= 0 && pos < (word.Length - 1))
								{
									string rearSegment = word.Substring(pos + 1);
									string frontSegment = word.Remove(pos + 1);

									//-(1)- Now see if the front segment will fit
									int dotsFrontSeg = SumOfDots(font, frontSegment);

									//-(2)- Concatenated but hyphenated word does not fit
									if ((wideNow + blankDotSum + dotsFrontSeg) > printRegion)
									{
										//-i)- Submit accumulated string as is for now...
										LabelPrinterMgr.BldStr(builder, align, font, xLeft, xRight, yNext, remains);
										yNext += font.lineHeight;

										//-ii)- Counter for vertical adjustment
										adjCnt++;
										if (yAdj1 > 0)
										{
											yAdj1--;
											yNext++;
											if (yAdj2 > 0)
											{
												yAdj2--;
												yNext++;
												if (yAdj3 > 0)
												{
													yAdj3--;
													yNext++;
													if (yAdj4 > 0)
													{
														yAdj4--;
														yNext++;
													}
												}
											}
										}

										//-iii)- Start anew from this hyphenated word onward
										remains = word;
										wideNow = SumOfDots(font, remains);

										//-iii)- Still won't fit!
										if (wideNow > printRegion)
										{
											//-i-]- See if the front segment will fit
											dotsFrontSeg = SumOfDots(font, frontSegment);

											//-<1>- Still won't fit!
											if (dotsFrontSeg > printRegion)
											{
												//-A- Scan out the explicit letters until just before width exceeded
												string nwString = String.Empty;
												string rawString = frontSegment;
												for (int i = 0; i < rawString.Length; i++)
												{
													//-a- Adding this letter is OK, keep going
													if (LabelPrinterMgr.SumOfDots(font, nwString + rawString[i]) <= printRegion)
													{
														nwString += rawString[i];
													}
													//-b- Adding this letter will blow out the print area
													else
													{
														//-1- Submit to printing module as is for now...
														LabelPrinterMgr.BldStr(builder, align, font, xLeft, xRight, yNext, nwString);
														yNext += font.lineHeight;

														//-2- Counter for vertical adjustment
														adjCnt++;
														if (yAdj1 > 0)
														{
															yAdj1--;
															yNext++;
															if (yAdj2 > 0)
															{
																yAdj2--;
																yNext++;
																if (yAdj3 > 0)
																{
																	yAdj3--;
																	yNext++;
																	if (yAdj4 > 0)
																	{
																		yAdj4--;
																		yNext++;
																	}
																}
															}
														}

														//-3- Start anew from this letter onward
														nwString = rawString[i].ToString();
													}
												}

												//-B- Leftover string before the hyphen, submit as is for now
												LabelPrinterMgr.BldStr(builder, align, font, xLeft, xRight, yNext, nwString);
												yNext += font.lineHeight;

												//-C- Counter for vertical adjustment
												adjCnt++;
												if (yAdj1 > 0)
												{
													yAdj1--;
													yNext++;
													if (yAdj2 > 0)
													{
														yAdj2--;
														yNext++;
														if (yAdj3 > 0)
														{
															yAdj3--;
															yNext++;
															if (yAdj4 > 0)
															{
																yAdj4--;
																yNext++;
															}
														}
													}
												}


												//-D- Work on the rest of the hyphenated word
												remains = rearSegment;
												wideNow = SumOfDots(font, remains);

												//-i)- Still won't fit!
												if (wideNow > printRegion)
												{
													//-A- Scan out the explicit letters until just before width exceeded
													nwString = String.Empty;
													rawString = rearSegment;
													for (int i = 0; i < rawString.Length; i++)
													{
														//-a- Adding this letter is OK, keep going
														if (LabelPrinterMgr.SumOfDots(font, nwString + rawString[i]) <= printRegion)
														{
															nwString += rawString[i];
														}
														//-b- Adding this letter will blow out the print area
														else
														{
															//-1- Submit to printing module as is for now...
															LabelPrinterMgr.BldStr(builder, align, font, xLeft, xRight, yNext, nwString);
															yNext += font.lineHeight;

															//-2- Counter for vertical adjustment
															adjCnt++;
															if (yAdj1 > 0)
															{
																yAdj1--;
																yNext++;
																if (yAdj2 > 0)
																{
																	yAdj2--;
																	yNext++;
																	if (yAdj3 > 0)
																	{
																		yAdj3--;
																		yNext++;
																		if (yAdj4 > 0)
																		{
																			yAdj4--;
																			yNext++;
																		}
																	}
																}
															}

															//-3- Start anew from this letter onward
															nwString = rawString[i].ToString();
														}
													}

													//-b- Leftover string after the hyphen, submit as is for now
													LabelPrinterMgr.BldStr(builder, align, font, xLeft, xRight, yNext, nwString);
													yNext += font.lineHeight;

													//-c- Counter for vertical adjustment
													adjCnt++;
													if (yAdj1 > 0)
													{
														yAdj1--;
														yNext++;
														if (yAdj2 > 0)
														{
															yAdj2--;
															yNext++;
															if (yAdj3 > 0)
															{
																yAdj3--;
																yNext++;
																if (yAdj4 > 0)
																{
																	yAdj4--;
																	yNext++;
																}
															}
														}
													}

													//-d- Prepare to clear
													remains = String.Empty;
													wideNow = 0;
												}
											}
											//-<2>- Front segment fits in a line by itself
											else 
											{
												//-A- Submit the front segment as is for now...
												LabelPrinterMgr.BldStr(builder, align, font, xLeft, xRight, yNext, frontSegment);
												yNext += font.lineHeight;

												//-B- Counter for vertical adjustment
												adjCnt++;
												if (yAdj1 > 0)
												{
													yAdj1--;
													yNext++;
													if (yAdj2 > 0)
													{
														yAdj2--;
														yNext++;
														if (yAdj3 > 0)
														{
															yAdj3--;
															yNext++;
															if (yAdj4 > 0)
															{
																yAdj4--;
																yNext++;
															}
														}
													}
												}

												//-C- Work on the rest of the hyphenated word
												remains = rearSegment;
												wideNow = SumOfDots(font, remains);

												//-D- Still won't fit!
												if (wideNow > printRegion)
												{
													//-a- Scan out the explicit letters until just before width exceeded
													string nwString = String.Empty;
													string rawString = rearSegment;
													for (int i = 0; i < rawString.Length; i++)
													{
														//-1- Adding this letter is OK, keep going
														if (LabelPrinterMgr.SumOfDots(font, nwString + rawString[i]) <= printRegion)
														{
															nwString += rawString[i];
														}
														//-2- Adding this letter will blow out the print area
														else
														{
															//-(1)- Submit to printing module as is for now...
															LabelPrinterMgr.BldStr(builder, align, font, xLeft, xRight, yNext, nwString);
															yNext += font.lineHeight;

															//-(2)- Counter for vertical adjustment
															adjCnt++;
															if (yAdj1 > 0)
															{
																yAdj1--;
																yNext++;
																if (yAdj2 > 0)
																{
																	yAdj2--;
																	yNext++;
																	if (yAdj3 > 0)
																	{
																		yAdj3--;
																		yNext++;
																		if (yAdj4 > 0)
																		{
																			yAdj4--;
																			yNext++;
																		}
																	}
																}
															}

															//-(3)- Start anew from this letter onward
															nwString = rawString[i].ToString();
														}
													}

													//-b- Leftover string after the hyphen, submit as is for now
													LabelPrinterMgr.BldStr(builder, align, font, xLeft, xRight, yNext, nwString);
													yNext += font.lineHeight;

													//-c- Counter for vertical adjustment
													adjCnt++;
													if (yAdj1 > 0)
													{
														yAdj1--;
														yNext++;
														if (yAdj2 > 0)
														{
															yAdj2--;
															yNext++;
															if (yAdj3 > 0)
															{
																yAdj3--;
																yNext++;
																if (yAdj4 > 0)
																{
																	yAdj4--;
																	yNext++;
																}
															}
														}
													}

													//-d- Prepare to clear
													remains = String.Empty;
													wideNow = 0;
												}
											}
										}
									}
									//-(3)- Concatenated, hyphenated word just fits
									else 
									{
										//-a)- Submit as is for now...
										remains += (" " + frontSegment);
										LabelPrinterMgr.BldStr(builder, align, font, xLeft, xRight, yNext, remains);
										yNext += font.lineHeight;

										//-b)- Counter for vertical adjustment
										adjCnt++;
										if (yAdj1 > 0)
										{
											yAdj1--;
											yNext++;
											if (yAdj2 > 0)
											{
												yAdj2--;
												yNext++;
												if (yAdj3 > 0)
												{
													yAdj3--;
													yNext++;
													if (yAdj4 > 0)
													{
														yAdj4--;
														yNext++;
													}
												}
											}
										}

										//-c)- Now attempt begin concatenating rear segment as first word of new line part 2
										remains = rearSegment;
										// The rear segment is not checked against the region here.
										// Its width is only compared when the next word arrives or
										// when the final fragment is flushed.
										wideNow = SumOfDots(font, remains);
									}
								}
								//-C- Just the last word is clipped, no hyphen, take care of it
								else 
								{
									//-a- Submit as is for now...
									LabelPrinterMgr.BldStr(builder, align, font, xLeft, xRight, yNext, remains);
									yNext += font.lineHeight;

									//-b- Counter for vertical adjustment
									adjCnt++;
									if (yAdj1 > 0)
									{
										yAdj1--;
										yNext++;
										if (yAdj2 > 0)
										{
											yAdj2--;
											yNext++;
											if (yAdj3 > 0)
											{
												yAdj3--;
												yNext++;
												if (yAdj4 > 0)
												{
													yAdj4--;
													yNext++;
												}
											}
										}
									}

									//-c- Start anew from this word onward
									remains = word;
									wideNow = SumOfDots(font, remains);

									//-A- Still won't fit!
									if (wideNow > printRegion)
									{
										//-a- Scan out the explicit letters until just before width exceeded
										string nwString = String.Empty;
										string rawString = remains;
										for (int i = 0; i < rawString.Length; i++)
										{
											//-2-1- Adding this letter is OK, keep going
											if (LabelPrinterMgr.SumOfDots(font, nwString + rawString[i]) <= printRegion)
											{
												nwString += rawString[i];
											}
											//-2-2- Adding this letter will blow out the print area
											else
											{
												//-1- Submit to printing module as is for now...
												LabelPrinterMgr.BldStr(builder, align, font, xLeft, xRight, yNext, nwString);
												yNext += font.lineHeight;

												//-2- Counter for vertical adjustment
												adjCnt++;
												if (yAdj1 > 0)
												{
													yAdj1--;
													yNext++;
													if (yAdj2 > 0)
													{
														yAdj2--;
														yNext++;
														if (yAdj3 > 0)
														{
															yAdj3--;
															yNext++;
															if (yAdj4 > 0)
															{
																yAdj4--;
																yNext++;
															}
														}
													}
												}

												//-3- Start anew from this letter onward
												nwString = rawString[i].ToString();
											}
										}

										//-b- Leftover string, submit as is for now
										LabelPrinterMgr.BldStr(builder, align, font, xLeft, xRight, yNext, nwString);
										yNext += font.lineHeight;

										//-c- Counter for vertical adjustment
										adjCnt++;
										if (yAdj1 > 0)
										{
											yAdj1--;
											yNext++;
											if (yAdj2 > 0)
											{
												yAdj2--;
												yNext++;
												if (yAdj3 > 0)
												{
													yAdj3--;
													yNext++;
													if (yAdj4 > 0)
													{
														yAdj4--;
														yNext++;
													}
												}
											}
										}

										//-d- Prepare to clear
										remains = String.Empty;
										wideNow = 0;
									}
								}
							}
						}
					}

					//-c- Last line fragment
					if (remains.Length > 0) 
					{
						//-1- Submit as is for now...
						LabelPrinterMgr.BldStr(builder, align, font, xLeft, xRight, yNext, remains);
						yNext += font.lineHeight;

						//-2- Counter for vertical adjustment
						adjCnt++;
						if (yAdj1 > 0)
						{
							yAdj1--;
							yNext++;
							if (yAdj2 > 0)
							{
								yAdj2--;
								yNext++;
								if (yAdj3 > 0)
								{
									yAdj3--;
									yNext++;
									if (yAdj4 > 0)
									{
										yAdj4--;
										yNext++;
									}
								}
							}
						}
					}
				}
			}

			//-5- Return the y-coordinate for next line
			return yNext;
		}




		/// <summary>
		/// Version1_2022_0630
		/// Source string must be preprocessed to contain newline characters.
		/// No hyphens (dashes) are allowed in tweezer
		/// Then it is easy to repeat calls to this function, until every real letter in the source string is eventually printed.
		/// Return X-cursor position when done, or -1 when the string still cannot fit in the space.
		/// </summary>
		private static int BldStrWhatFits(StringBuilder builder, PrintFont font, int xStart, int xRtMarg, int y, string sourceStr, out string remains)
		{
			//-1- Initialize
			int x = xStart;
			// The area is inclusive, measured from xStart to the right margin.
			int area = xRtMarg - xStart + 1;

			//---2--- Split string into words
			string[] words = sourceStr.Split(new Char[] { ' ' });

			// lineWidth grows by each word's width, then by spaceDots for the following space.
			// Each test is made after the addition.
			int lineWidth = 0;
			string singleLine = String.Empty;

			remains = String.Empty;

			for (int i = 0; i < words.Length; i++)
			{

				//---2--- Check the width of the incoming word
				lineWidth += LabelPrinterMgr.SumOfDots(font, words[i]);
				//---3--- Process the word
				if (lineWidth <= area)
				{
					//---a--- Addition of this word will not overflow line
					singleLine += words[i];

					//---b--- Check to see if there are more words to come
					if (i + 1 < words.Length)
					{
						//---i--- Yes: add a space and continue, see if there is room for a space in this line
						lineWidth += font.spaceDots;

						//---ii--- There is enough room for a space: 
						if (lineWidth <= area)
						{
							//---[a]--- Add a space and continue
							singleLine += " ";
						}
						//---d--- There is not even one more space dots left: 
						else
						{
							//---i--- Package up the remaining words into the remains string
							for (int j = i + 1; j < words.Length; j++)
							{
								remains += words[j];
								if (j + 1 < words.Length)
								{
									remains += " ";
								}
							}

							//---ii--- Output the current line
							x = LabelPrinterMgr.BldStrLfAlign(builder, font, xStart, y, singleLine);

							//---iii--- Jump out of loop
							break;
						}
					}
					//---c--- Done with the last word
					else
					{
						//---i--- Output the current line
						x = LabelPrinterMgr.BldStrLfAlign(builder, font, xStart, y, singleLine);

						//---ii--- No remains
						remains = String.Empty;
					}
				}
				//---c--- At least the current word did not fit:
				else
				{
					//---a--- Check if single line was empty
					if (String.IsNullOrEmpty(singleLine))
					{
						//---i--- Indicate problem
						x = -1;

						//---ii--- Stuff the entire source into the remains
						remains = sourceStr;

						//-4- Done here
						break;
					}
					//---b--- Single line is not empty
					else
					{
						//---c--- String the remaining words into remains
						for (int k = i; k < words.Length; k++)
						{
							// The word that overflowed leads remains, so it is retried first on
							// the next call.
							remains += words[k];
							if (k + 1 < words.Length)
							{
								remains += " ";
							}
						}

						//---3--- Output the current line
						x = LabelPrinterMgr.BldStrLfAlign(builder, font, xStart, y, singleLine);

						//---4--- Done here, jump out of for loop 
						break;
					}
				}
			}

			//-5- Return pointer
			return x;
		}

		/// <summary>
		/// Version1_2022_0610
		/// </summary>
		private static void BldStrCmd(StringBuilder builder, PrintFont font, int x, int y, string str)
		{
			//---1--- Trap bogus calls
			if (String.IsNullOrWhiteSpace(str))
			{
				// Whitespace-only text emits no command at all, so the builder is left unchanged.
				return;
			}

			//---2---Stuck in "middle" style if < 0 is sent
			if (x < 0)
			{
				// Negative coordinates are clamped to 0 before they are formatted into the
				// command.
				x = 0;
			}
			if (y < 0)
			{
				y = 0;
			}

			//---3--- Build the leading string
			string output = font.code + "," + x.ToString() + "," + y.ToString() + ",";
			if (font.size.Length == 0)
			{
				// A font with an empty size gets fixed default fields instead of its size and
				// format.
				output += "1,1,0,0,";
			}
			else
			{
				output += font.size + ",0," + font.format + ",0,0,";
			}

			//---4--- Special code for double-quote character use, per datasheet, or it will screw up the "MODE"
			output += str.Replace("^D", "^^D");

			//---5--- Build the output streaming command
			builder.AppendLine(output);
		}
	}
}
