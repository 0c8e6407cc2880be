/*
 * Runs the PictureConversion program's Main in process with source and destination paths, then
 * checks the file it writes and the exit code it leaves. Main is reached by reflection because it
 * is not public. Dispose resets the process-wide exit code so that one test's code cannot carry
 * into the next.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using Xunit;

namespace Tests
{
	public class PictureConversionTests : IDisposable
	{
		readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;

		public void Dispose()
		{
			Environment.ExitCode = 0;
			Directory.Delete(dir, true);
		}

		static void Convert(params string[] args)
		{
			Type program = Assembly.Load("PictureConversion").GetType("PictureConversion.Program");
			program.GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { args });
		}

		string Source(PixelFormat format, string name)
		{
			string path = Path.Combine(dir, name);
			// The source is a 3 by 2 bitmap whose only set pixel is (2, 1), so a conversion that
			// keeps that pixel can be checked.
			using (Bitmap bitmap = new Bitmap(3, 2, format))
			{
				bitmap.SetPixel(2, 1, Color.FromArgb(255, 10, 20, 30));
				bitmap.Save(path, ImageFormat.Bmp);
			}
			return path;
		}

		[Theory]
		[InlineData("out.png", "Png")]
		[InlineData("out.JPG", "Jpeg")]
		[InlineData("out.gif", "Gif")]
		[InlineData("out.xyz", "Bmp")]
		public void SavesInTheFormatOfTheExtensionAndEndsWith999(string name, string format)
		{
			string dest = Path.Combine(dir, name);

			// The extension picks the format regardless of case, an unknown extension gives a
			// bitmap, and success leaves exit code 999.
			Convert(Source(PixelFormat.Format24bppRgb, "in.bmp"), dest);

			Assert.Equal(999, Environment.ExitCode);
			using (Image image = Image.FromFile(dest))
				Assert.Equal(format, new ImageFormatConverter().ConvertToString(image.RawFormat));
		}

		[Fact]
		public void AlphaFileGivesEachPixelItsAlpha()
		{
			string source = Source(PixelFormat.Format32bppRgb, "in.bmp");
			// There is one alpha byte per pixel, row by row. Pixel (1, 0) takes index 1, which is
			// 50, and pixel (2, 1) takes index 1 * 3 + 2 = 5, which is 255.
			File.WriteAllBytes(source + ".alpha", new byte[] { 0, 50, 100, 150, 200, 255 });
			string dest = Path.Combine(dir, "out.png");

			Convert(source, dest);

			using (Bitmap png = new Bitmap(dest))
			{
				Assert.Equal(50, png.GetPixel(1, 0).A);
				Assert.Equal(Color.FromArgb(255, 10, 20, 30), png.GetPixel(2, 1));
			}
		}

		[Fact]
		public void EachFailureShowsItsMessageAndKeepsExitCode0()
		{
			string source = Source(PixelFormat.Format24bppRgb, "in.bmp");

			// Each failure shows a message box with an empty title, and a missing destination
			// folder is not created.
			Assert.Equal(new[] { ": args count mismatched" }, Dialogs.Run(() => Convert(source)));
			Assert.Equal(new[] { ": source file not found." }, Dialogs.Run(() => Convert(source + "x", "out.png")));
			string dest = Path.Combine(dir, "missing", "out.png");
			Assert.Equal(new[] { "Cannot save the file: " + dest }, Dialogs.Run(() => Convert(source, dest)));
			Assert.Equal(0, Environment.ExitCode);
		}
	}
}
