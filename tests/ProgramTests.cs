/*
 * Runs the ImageAutoCropper entry point in-process against PNGs drawn into a temporary folder,
 * then checks both the console text it prints and the cropped files it writes. Run swaps
 * Console.Out around the call so that each test can assert on the messages. xUnit builds a new
 * instance for each test, so the constructor and Dispose give every test its own empty folder and
 * delete it afterwards.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using Xunit;

namespace ImageAutoCropper.Tests
{
    public class ProgramTests : IDisposable
    {
        private const string Usage = "Input parameter is invalid or not present. Must be a file or directory path.";
        // A dark colour with no zero channel: the only kind of pixel that extends the crop.
        private static readonly Brush Ink = new SolidBrush(Color.FromArgb(50, 60, 70));
        /// <summary>
        /// A GUID name keeps each instance's folder apart from the others.
        /// </summary>
        private readonly string Folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public ProgramTests()
        {
            Directory.CreateDirectory(Folder);
        }

        public void Dispose()
        {
            Directory.Delete(Folder, true);
        }

        private static string Run(params string[] args)
        {
            TextWriter original = Console.Out;
            StringWriter output = new StringWriter();
            // Console.Out is process-wide, so the finally block must restore it or later output
            // would go into this writer.
            Console.SetOut(output);
            try
            {
                // The string array is wrapped in an object array so that it reaches Main as its
                // single parameter.
                Assembly.Load("ImageAutoCropper").EntryPoint.Invoke(null, new object[] { args });
            }
            finally
            {
                Console.SetOut(original);
            }
            return output.ToString();
        }

        private string Draw(string name, int width, int height, Action<Graphics> paint)
        {
            string path = Path.Combine(Folder, name);
            using (Bitmap bitmap = new Bitmap(width, height))
            {
                using (Graphics graphics = Graphics.FromImage(bitmap))
                {
                    // The white background stays out of the crop, so only the painted shapes
                    // decide the result.
                    graphics.Clear(Color.White);
                    paint(graphics);
                }
                bitmap.Save(path, System.Drawing.Imaging.ImageFormat.Png);
            }
            return path;
        }

        private static Size SizeOf(string path)
        {
            // Disposing the image releases the file handle that Image.FromFile keeps, which lets
            // Dispose delete the folder.
            using (Image image = Image.FromFile(path))
            {
                return image.Size;
            }
        }

        [Fact]
        public void FolderCropsEveryImageAndReportsOtherFiles()
        {
            Draw("a.png", 40, 30, g => g.FillRectangle(Ink, 0, 0, 20, 10));
            Draw("b.png", 50, 20, g => g.FillRectangle(Ink, 10, 5, 20, 10));
            string text = Path.Combine(Folder, "notes.txt");
            File.WriteAllText(text, "not an image");

            string output = Run(Folder);

            // The text file counts among the files found and is reported, but the images are still
            // cropped.
            Assert.Contains("Found 3 files.", output);
            Assert.Contains("Error processing file " + text, output);
            Assert.Equal(new Size(20, 10), SizeOf(Path.Combine(Folder, "a-cropped.png")));
            // The expected sizes keep the top-left corner: b.png's ink at (10,5), 20 by 10, gives
            // a crop of 30 by 15.
            Assert.Equal(new Size(30, 15), SizeOf(Path.Combine(Folder, "b-cropped.png")));
        }

        [Fact]
        public void FileCropIgnoresBlackAndNearWhiteAndIsJpeg()
        {
            string image = Draw("photo.png", 60, 40, g =>
            {
                g.FillRectangle(Ink, 5, 5, 20, 10);
                g.FillRectangle(Brushes.Black, 40, 0, 20, 40);
                g.FillRectangle(new SolidBrush(Color.FromArgb(200, 200, 200)), 35, 30, 1, 1);
            });

            Assert.Contains("Image successfully cropped. Output file: photo-cropped.png", Run(image));

            string crop = Path.Combine(Folder, "photo-cropped.png");
            // The black band and the grey 200 pixel are not counted, so only the ink at (5,5) sets
            // the size: 5+20 by 5+10.
            Assert.Equal(new Size(25, 15), SizeOf(crop));
            byte[] bytes = File.ReadAllBytes(crop);
            // FF D8 is the JPEG start marker, so the output is JPEG data despite its .png name.
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, new[] { bytes[0], bytes[1] });
        }

        [Fact]
        public void WrongArgumentCountPrintsUsage()
        {
            Assert.Contains(Usage, Run());
            Assert.Contains(Usage, Run(Folder, Folder));
        }

        [Fact]
        public void ImageWithNoCountedPixelIsReportedAndNotWritten()
        {
            // An all-white image has no counted pixel.
            string image = Draw("blank.png", 20, 20, g => { });

            Assert.Contains("Error processing file " + image, Run(image));
            Assert.False(File.Exists(Path.Combine(Folder, "blank-cropped.png")));
        }
    }
}
