/*
 * Crops images from the command line: given one path, it crops that file, or every file directly
 * inside that folder, and writes each result next to its source with "-cropped" added before the
 * extension. Main chooses the mode and prints any error for each file. CropImage scans every pixel
 * of a copy of the image for pixels that count as content. It keeps the region from the top-left
 * corner to the furthest such pixel on each axis. Both save calls encode the result as JPEG,
 * whatever the extension.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
namespace ImageAutoCropper
{
    internal sealed class Program
    {
        private static void Main(string[] args)
        {
            Console.Title = System.Windows.Forms.Application.ProductName;
            string Folder = string.Empty;
            // GetUpperBound(0) is 0 only when exactly one argument is given. With no arguments it
            // is -1, and with more it is above 0; in both cases Folder stays empty and the
            // invalid-input message prints.
            if (args.GetUpperBound(0) == 0)
            {
                Folder = args[0];
            }

            if (!string.IsNullOrEmpty(Folder) )
            {
                if (Directory.Exists(Folder))
                {
                    Console.WriteLine("Input treated as folder.");
                    // GetFiles lists every top-level file with no filter. The array is taken
                    // before any output is written, so new -cropped files are not picked up in
                    // this run. Files that are not images fail in Image.FromFile, the catch
                    // reports them, and the loop goes on.
                    string[] FilesInDirectory = Directory.GetFiles(Folder);
                    int totalFiles = FilesInDirectory.GetLength(0);
                    Console.WriteLine("Found " + totalFiles + " files.");
                    Console.WriteLine("Press Ctrl+C to abort process");
                    int fileNumber = 0;
                foreach (string File in FilesInDirectory)
                    {
                        fileNumber++;
                        try
                        {
                            string CroppedFilename = Path.GetFileNameWithoutExtension(File) + "-cropped" + Path.GetExtension(File);
                            using (Image InputPicture = Image.FromFile(File))
                            using (Image CroppedPicture = CropImage(InputPicture))
                            {
                                // The name keeps the source extension, but the data written is
                                // JPEG.
                                CroppedPicture.Save(Path.Combine(Folder, CroppedFilename), System.Drawing.Imaging.ImageFormat.Jpeg);
                            }
                            Console.WriteLine("Image " + fileNumber + " of " + totalFiles + " successfully cropped. Output file: " + CroppedFilename);
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine("Error processing file " + File);
                            Console.WriteLine(ex.GetType().Name);
                            Console.WriteLine(ex.Message);
                        }
                        // Each loaded Image is disposed above, and collecting per file frees
                        // its memory before the next one.
                        GC.Collect();
                    }
                    return;
                }
                else
                {
                    if (File.Exists(Folder))
                    {
                        Console.WriteLine("Input treated as file.");
                        try
                        {
                            string CroppedFilename = Path.GetFileNameWithoutExtension(Folder) + "-cropped" + Path.GetExtension(Folder);
                            // GetDirectoryName of a bare file name is empty, so the output then
                            // lands in the current directory.
                            CropImage( Image.FromFile(Folder)).Save(Path.Combine(Path.GetDirectoryName(Folder), CroppedFilename), System.Drawing.Imaging.ImageFormat.Jpeg);
                            Console.WriteLine("Image successfully cropped. Output file: " + CroppedFilename);
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine("Error processing file " + Folder);
                            Console.WriteLine(ex.GetType().Name);
                            Console.WriteLine(ex.Message);
                        }
                    }
                }
            }
            else
            {
                Console.WriteLine("Input parameter is invalid or not present. Must be a file or directory path.");
            }
        }

        private static Image CropImage(Image InputPicture)
        {

            int X = 0, Y = 0;

            // The copy gives GetPixel a Bitmap to read. It is scanned once, with one GetPixel call
            // per pixel, and is disposed on both exits.
            Bitmap ObjBitmap = new Bitmap(InputPicture);
            
            Color PixelColor;
            int Right = 0;
            // MaxX and Bottom start at -1 so that MaxX + 1 and Bottom + 1 are zero when nothing
            // matches.
            int MaxX = -1;
            int Bottom = -1;
            int Top = 0;


            for (Y = 0; Y != ObjBitmap.Height; Y++)
            {
                for (X = 0; X != ObjBitmap.Width; X++)
                {
                    PixelColor = ObjBitmap.GetPixel(X, Y);

                    // A pixel counts when no channel is zero and at least one channel is below
                    // 180. For example, (120, 200, 200) counts, (200, 200, 200) is too light, and
                    // (0, 90, 90) has a zero channel. The non-short-circuit & and | evaluate every
                    // test.
                    if ((PixelColor.R != 0 ) & (PixelColor.G != 0) & (PixelColor.B != 0 ) & ((PixelColor.R < 180) | (PixelColor.G < 180) | (PixelColor.B < 180)))
                    {
                        if (Right <= 0 & Right < X)
                        {
                            Right = X;
                        }
                        if (Top <= 0 & Top < Y)
                        {
                            Top = Y;
                        }
                        // The width check always passes, since X stays below Width, so MaxX ends
                        // as the largest X of any counted pixel.
                        if (MaxX <= ObjBitmap.Width & MaxX < X)
                        {
                            MaxX = X;
                        }
                        // Rows are visited in increasing Y, so Bottom ends as the lowest row that
                        // holds a counted pixel.
                        if (Bottom <= ObjBitmap.Height & Bottom < Y)
                        {
                            Bottom = Y;
                        }
                    }

                }

            }
            // The size runs from the origin to the last counted pixel. For example, a last match
            // at x=399, y=299 gives a 400x300 result. If no pixel matches, both sizes are zero,
            // the constructor throws, and the caller's catch reports it.
            Bitmap CroppedBitmap;
            try
            {
                CroppedBitmap = new Bitmap(MaxX + 1, Bottom + 1);
            }
            catch
            {
                // The working copy is freed before the exception leaves, since the caller never
                // receives it.
                ObjBitmap.Dispose();
                throw;
            }

            Graphics CroppedGraphics = Graphics.FromImage(CroppedBitmap);

            // A new bitmap starts fully transparent, so filling it with white makes transparent
            // source areas come out white once saved as JPEG.
            CroppedGraphics.Clear(Color.White);

            // The source is drawn unscaled at the origin, so anything past MaxX/Bottom is clipped.
            CroppedGraphics.DrawImage(ObjBitmap, 0, 0);

            ObjBitmap.Dispose();

            CroppedGraphics.Dispose();

            // The caller owns the returned bitmap and must dispose it; the folder loop does so
            // with using.
            return CroppedBitmap;

        }
    }
}
