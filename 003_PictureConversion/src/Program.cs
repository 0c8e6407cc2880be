/*
 * Converts one image file to another format from the command line: the first argument is the
 * source, and the extension of the second, the destination, picks the output format. A 32-bit BMP
 * written as PNG can first take per-pixel alpha from a sidecar byte file. Argument, missing-file
 * and save errors are shown in message boxes, and only a successful save sets exit code 999.
 */
using System;
using System.Windows.Forms;

namespace PictureConversion
{
    static class Program
    {
        /// <summary>
        /// アプリケーションのメイン エントリ ポイントです。
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // Exactly two arguments are required, the source path and then the destination path.
            if(args.Length != 2)
            {
                MessageBox.Show("args count mismatched");
                return;
            }

            var sourcePath = args[0];
            var destPath = args[1];

            if(System.IO.File.Exists(sourcePath) == false)
            {
                MessageBox.Show("source file not found.");
                return;
            }

            // An unreadable or non-image source throws here and ends the process without a message
            // box. The image is read from the file's bytes so the file stays unlocked and can be
            // the destination too.
            var bitmap = new System.Drawing.Bitmap(new System.IO.MemoryStream(System.IO.File.ReadAllBytes(sourcePath)));
            // Both extension checks ignore case through ToUpper, so "a.bmp" and "A.BMP" both
            // qualify.
            if(bitmap.PixelFormat == System.Drawing.Imaging.PixelFormat.Format32bppRgb &&
                System.IO.Path.GetExtension(sourcePath).ToUpper() == ".BMP" &&
                System.IO.Path.GetExtension(destPath).ToUpper() == ".PNG")
            {
                // assumes RGB24 + ALPHA8
                // .BMP is not supported alpha channel.
                var alphaPath = sourcePath + ".alpha";
                // Without the sidecar, the original bitmap is saved unchanged.
                if(System.IO.File.Exists(alphaPath) == true)
                {
                    // alpha-applying
                    var alphaBin = System.IO.File.ReadAllBytes(alphaPath);
                    var newBitmap = new System.Drawing.Bitmap(bitmap.Width, bitmap.Height,
                        System.Drawing.Imaging.PixelFormat.Format32bppArgb);

                    // The sidecar holds one alpha byte per pixel, read row by row from top-left,
                    // so a 4x3 image uses bytes 0 to 11, and pixel (1,2) uses byte 2*4+1 = 9; a
                    // shorter file throws IndexOutOfRangeException outside the try.
                    int i = 0;
                    for(int y = 0; y < bitmap.Height; y++)
                    {
                        for(int x = 0; x < bitmap.Width; x++)
                        {
                            var color = bitmap.GetPixel(x, y);
                            // Keeps the source pixel's RGB values and replaces only its alpha.
                            newBitmap.SetPixel(x, y, System.Drawing.Color.FromArgb(alphaBin[i], color));
                            i++;
                        }
                    }

                    bitmap = newBitmap;
                }
            }
            
            try
            {
                var destExt = System.IO.Path.GetExtension(destPath);
                // The comparison ignores case, and ".jpeg" or ".tiff" fall through to the plain
                // Save below.
                if(string.Compare(destExt, ".png", true) == 0)
                {
                    bitmap.Save(destPath, System.Drawing.Imaging.ImageFormat.Png);
                }
                else if(string.Compare(destExt, ".bmp", true) == 0)
                {
                    bitmap.Save(destPath, System.Drawing.Imaging.ImageFormat.Bmp);
                }
                else if(string.Compare(destExt, ".jpg", true) == 0)
                {
                    bitmap.Save(destPath, System.Drawing.Imaging.ImageFormat.Jpeg);
                }
                else if(string.Compare(destExt, ".tif", true) == 0)
                {
                    bitmap.Save(destPath, System.Drawing.Imaging.ImageFormat.Tiff);
                }
                else if(string.Compare(destExt, ".gif", true) == 0)
                {
                    bitmap.Save(destPath, System.Drawing.Imaging.ImageFormat.Gif);
                }
                else
                {
                    bitmap.Save(destPath);
                }

                // The process otherwise exits with code 0, so callers must read 999 as success.
                Environment.ExitCode = 999;
            }
            catch(Exception)
            {
                MessageBox.Show(destPath, "Cannot save the file");
            }
        }
    }
}
