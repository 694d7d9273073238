/*
 * Reduces the colour depth of bitmaps. Subtractive scales each RGB channel down to a few levels,
 * quantizes it by plain clamping or by one of two error-diffusion patterns, and writes the result
 * back into the same bitmap. ConvertToGrayScale and ConvertTo8color work pixel by pixel on a copy
 * instead. The public methods swallow exceptions: Subtractive then returns its possibly
 * half-written input, and the two converters return null.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
	
namespace FenlaVex
{
	public static class SubtractiveColor
	{
		/// <summary>
		/// Largest colorBit that Subtractive processes; above 12 the bitmap comes back untouched.
		/// </summary>
		private const int subtractiveExecuteMin = 12;

		/// <summary>
		/// 減色処理
		/// （Subtractive Color Conversion）
		/// </summary>
		public static Bitmap Subtractive(Bitmap source, int colorBit)
		{
			// Both branches pick pattern one, so any colorBit of 12 or less is dithered; the
			// bitmap is changed in place, so the inner return value is not needed.
			try
			{
				// 現状では 4096 色（12bit）以下のみ対象
				// ってかまじでそんなディスプレイあるのかな...。
				if (colorBit == 3)
				{
					Subtractive(source, (int)SubtractiveMethod.RandomDithering1, colorBit);
				}
				else if (colorBit <= subtractiveExecuteMin)
				{
					Subtractive(source, (int)SubtractiveMethod.RandomDithering1, colorBit);
				}
			}
			catch
			{
			}

			// The caller gets back the object it passed, whether processing ran, was skipped or
			// failed partway.
			return source;
		}

		/// <summary>
		/// 減色処理
		/// </summary>
		private enum SubtractiveMethod : int
		{
			/// <summary>
			/// Passed to the private overload as an int; any value other than 1 or 2 falls through
			/// to plain clamping.
			/// </summary>
			NoneDithering = 0
			, RandomDithering1 = 1
			, RandomDithering2 = 2
		};

		/// <summary>
		/// 画像加工処理
		/// 　画像を減色変換し、指定色数まで色数を減らす。画像の雰囲気によって
		/// 　色数を減らしていくとブロック状の不自然な画像になるので乱数変換に
		/// 　ドット抜けして不自然に見えないようにする。
		/// </summary>
		private static Bitmap Subtractive(Bitmap source, int method, int colorBit)
		{
			try
			{
				if (source != null)
				{
					// 画像取得
					int intHeight = 0;
					int intWidth = 0;
					intWidth = source.Width;
					intHeight = source.Height;
					// 1色あたりの階調の最大値(colorBitを3色で分ける。12bitなら15、3bitなら1)
					int intMaxLevel = (1 << (colorBit / 3)) - 1;
					// Size of one level in 0..255 units: 17 for 12 bits, 255 for 3 bits. It scales
					// values down here and back up when pixels are written.
					double dblStep = 255.0 / intMaxLevel;
					// Arrays are indexed channel, x, y, where channel 0 is red, 1 green and 2
					// blue.
					double[,,] dblSourceColor = new double[3, intWidth, intHeight];
					int[,,] intOutputColor = new int[3, intWidth, intHeight];

					// 事前処理
					for (int i = 0; i < intHeight; i++)
					{
						for (int j = 0; j < intWidth; j++)
						{
							// x is j and y is i. Alpha is not read, and the output pixels are
							// written fully opaque.
							Color pixel = source.GetPixel(j, i);
							// Channels are scaled to a 0..intMaxLevel range; for 12 bits that is 0..15
							// (16 levels per channel, 4096 colours), e.g. 255 becomes 15.0 and 136
							// becomes 8.0.
							dblSourceColor[0, j, i] = ((double)pixel.R / dblStep); // 255 / 15 = 17
							dblSourceColor[1, j, i] = ((double)pixel.G / dblStep);
							dblSourceColor[2, j, i] = ((double)pixel.B / dblStep);
						}
					}
					
					// 減色処理
					switch (method)
					{
						case (int)SubtractiveMethod.RandomDithering1:
							ExecuteRandomDithering1(ref intWidth, ref intHeight, ref dblSourceColor, ref intOutputColor, intMaxLevel);
							break;
						case (int)SubtractiveMethod.RandomDithering2:
							ExecuteRandomDithering2(ref intWidth, ref intHeight, ref dblSourceColor, ref intOutputColor, intMaxLevel);
							break;
						default:
							ExecuteNoneDithering(ref intWidth, ref intHeight, ref dblSourceColor, ref intOutputColor, intMaxLevel);
							break;
					}
					
					// 出力画像を作成
					for (int i = 0; i < intHeight; i++)
					{
						for (int j = 0; j < intWidth; j++)
						{
							// Levels times the step map back to 0..255; for 12 bits 15 gives 255 and 8
							// gives 136.
							source.SetPixel(j, i, Color.FromArgb((int)(intOutputColor[0, j, i]*dblStep) , (int)(intOutputColor[1, j, i]*dblStep) ,(int)(intOutputColor[2, j, i]*dblStep)));
						}
					}
					
					dblSourceColor = null;
					intOutputColor = null;
				}
			}
			catch
			{
			}
			
			return source;
		}
		/// <summary>
		/// 減色模様付け加工（Noneモード）
		/// </summary>
		private static void ExecuteNoneDithering(ref int ImageWidth, ref int ImageHeight, ref double[,,] SourceColor, ref int[,,] OutputColor, int MaxLevel)
		{
			try
			{
				for (int k = 0; k < 3; k++)
				{
					for (int i = 0; i < ImageHeight; i++)
					{
						for (int j = 0; j < ImageWidth; j++)
						{
							// The cast truncates, so a scaled 8.9 becomes level 8; the clamp keeps
							// the result within 0..MaxLevel.
							OutputColor[k, j, i] = (int)Math.Min(Math.Max(SourceColor[k, j, i], 0), MaxLevel);
						}
					}
				}
			}
			catch
			{
				throw;
			}
		}
		
		/// <summary>
		/// 減色模様付け加工（パターン１）
		/// 　右方向に7/16、左斜め下方向3/16、下方向5/16、右下方向1/16の配分を加算
		/// </summary>
		private static void ExecuteRandomDithering1(ref int ImageWidth, ref int ImageHeight, ref double[,,] SourceColor, ref int[,,] OutputColor, int MaxLevel)
		{
			try
			{
				int intColor;
				double dblAp;

				for (int k = 0; k < 3; k++)
				{
					// Per-channel error buffer with a spare column on each side and a spare row
					// below. The offset j + 1 keeps writes to j - 1, j + 1 and row i + 1 in range
					// at the edges. It is rebuilt for each channel, so error never crosses
					// channels.
					double[,] dblAN = new double[ImageWidth + 2, ImageHeight + 1];
					for (int i = 0; i < ImageHeight; i++)
					{
						for (int j = 0; j < ImageWidth; j++)
						{
							// 修正値を補正したカラーコードを求める
							intColor = (int)Math.Min(Math.Max(SourceColor[k, j, i] + dblAN[j + 1, i], 0), MaxLevel);
							// The error is the unadjusted source minus the chosen level. For
							// example, 8.4 with no carried error gives level 8, then 0.4 / 16 =
							// 0.025, and the right neighbour receives 0.175.
							OutputColor[k, j, i] = intColor;

							// 丸め誤差を計算
							dblAp = (SourceColor[k, j, i] - intColor) / 16;

							// 右方向に7/16の比率で誤差パラメータを加算
							dblAN[j + 1 + 1, i] += dblAp * 7;

							// 左斜め下方向3/16の比率で誤差パラメータを加算
							dblAN[j + 1 - 1, i + 1] += dblAp * 3;

							// 下方向5/16の比率で誤差パラメータを加算
							dblAN[j + 1, i + 1] += dblAp * 5;

							// 右下方向1/16の比率で誤差パラメータを加算
							dblAN[j + 1 + 1, i + 1] += dblAp * 1;
						}
					}
				}
			}
			catch
			{
				throw;
			}
		}
		
		/// <summary>
		/// 減色模様付け加工（パターン２）
		/// </summary>
		private static void ExecuteRandomDithering2(ref int ImageWidth, ref int ImageHeight, ref double[,,] SourceColor, ref int[,,] OutputColor, int MaxLevel)
		{
			try
			{
				int intColor;
				double dblAp;

				for (int k = 0; k < 3; k++)
				{
					// Two spare columns on each side and two rows below, used at offset j + 2,
					// hold the wider 5-by-3 spread.
					double[,] dblAN = new double[ImageWidth + 4, ImageHeight + 2];
					for (int i = 0; i < ImageHeight; i++)
					{
						for (int j = 0; j < ImageWidth; j++)
						{
							// 修正値を補正したカラーコードを求める
							intColor = (int)Math.Min(Math.Max(SourceColor[k, j, i] + dblAN[j + 2, i], 0), MaxLevel);
							// The twelve weights, 7 5 / 3 5 7 5 3 / 1 3 5 3 1, sum to 48, so the
							// whole error is spread across this row and the next two.
							OutputColor[k, j, i] = intColor;

							// 丸め誤差を計算
							dblAp = (SourceColor[k, j, i] - intColor) / 48;

							// 右方向7/48の比率で誤差パラメータを加算
							dblAN[j + 2 + 1, i] += dblAp * 7;
							dblAN[j + 2 + 2, i] += dblAp * 5;

							// 次の行 
							dblAN[j + 2 - 2, i + 1] += dblAp * 3;
							dblAN[j + 2 - 1, i + 1] += dblAp * 5;
							dblAN[j + 2 - 0, i + 1] += dblAp * 7;
							dblAN[j + 2 + 1, i + 1] += dblAp * 5;
							dblAN[j + 2 + 2, i + 1] += dblAp * 3;

							// 次の行 
							dblAN[j + 2 - 2, i + 2] += dblAp * 1;
							dblAN[j + 2 - 1, i + 2] += dblAp * 3;
							dblAN[j + 2 - 0, i + 2] += dblAp * 5;
							dblAN[j + 2 + 1, i + 2] += dblAp * 3;
							dblAN[j + 2 + 2, i + 2] += dblAp * 1;
						}
					}
				}
			}
			catch
			{
				throw;
			}
		}

		/// <summary>
		/// 画像加工処理
		/// 　グレースケールへ変換する
		/// </summary>
		public static Bitmap ConvertToGrayScale(Bitmap source)
		{
			if (source == null) return null;
			
			try
			{
				// Works on a copy, so the source bitmap stays unchanged.
				Bitmap convertedSamplingBitmap = new Bitmap(source);
				
				for (int sy = 0; sy < source.Height; sy++)
				{
					for (int sx = 0; sx < source.Width; sx++)
					{
						Color rgb = convertedSamplingBitmap.GetPixel(sx, sy);
						// The weights add up to 1, so the sum stays within byte range. Clearing
						// the low bit below turns 201 into 200.
						byte pixel = (byte)((rgb.R * 0.29891) + (rgb.G * 0.58661) + (rgb.B * 0.11448));
						
						// FC6100 のディスプレーでは、シャドウマスク解像度が 480 であるが、
						// 横解像度が 720 のためモアレが発生しているように見えている状態。
						// やむを得ないと思われるが 2ドット単位の画像データで上下中心に配置すると
						// 角が欠けてマシとなるためドット数を調整する。
						
						pixel &= 254; // ビット反転で下位＝1Bit 分クリア
						
						// セットカラー８に合わせて補正する
						convertedSamplingBitmap.SetPixel(sx, sy, Color.FromArgb(pixel, pixel, pixel));
					}
				}
				
				return convertedSamplingBitmap;
			}
			catch
			{
				// Any exception discards the partly converted copy and yields null.
				return null;
			}
		}

		/// <summary>
		/// 画像加工処理
		/// 　8色へ変換処理する（模様なしで8色へ変換する）
		/// </summary>
		public static Bitmap ConvertTo8color(Bitmap source)
		{
			if (source == null) return null;
			
			try
			{
				Bitmap convertedSamplingBitmap = new Bitmap(source);
				
				for (int sy = 0; sy < source.Height; sy++)
				{
					for (int sx = 0; sx < source.Width; sx++)
					{
						Color rgb = convertedSamplingBitmap.GetPixel(sx, sy);
						
						// RGB カラーで 128 以上の場合は輝度 100%、未満は 0% で換算する
						byte pixelR;
						byte pixelG;
						byte pixelB;
						
						// Each channel is thresholded at 128 on its own, which gives eight
						// possible colours; for example, (200, 100, 128) becomes (255, 0, 255).
						if (0x80 <= rgb.R) pixelR = 255;
						else pixelR = 0;
						if (0x80 <= rgb.G) pixelG = 255;
						else pixelG = 0;
						if (0x80 <= rgb.B) pixelB = 255;
						else pixelB = 0;

						// セットカラー８に合わせて補正する
						convertedSamplingBitmap.SetPixel(sx, sy, Color.FromArgb(pixelR, pixelG, pixelB));
					}
				}
				
				return convertedSamplingBitmap;
			}
			catch
			{
				return null;
			}
		}
	}
}
