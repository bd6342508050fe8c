/*
 * Exercises the SizeGenerator program end to end by loading its assembly and invoking its entry
 * point with argument arrays, capturing everything it writes to Console output and error into two
 * fields. Each test gets a fresh folder under the temp path, created by the constructor and
 * deleted recursively by Dispose, where it draws a 400 by 300 source image. Assertions then check
 * the captured text or the resized files written beside the source.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using Xunit;

namespace PictureResizer.Tests
{
    // Runs SizeGenerator as a user does, with Console redirected; one class, so that no two tests run at once.
    public class ProgramTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own random folder and
        /// no files are shared between tests.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private string output;
        private string error;

        public ProgramTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        private string DrawImage(string name = "photo.png")
        {
            string path = Path.Combine(folder, name);
            using (Bitmap bitmap = new Bitmap(400, 300))
            {
                using (Graphics graphics = Graphics.FromImage(bitmap))
                {
                    graphics.Clear(Color.SteelBlue);
                    graphics.FillEllipse(Brushes.Orange, 50, 50, 300, 200);
                }
                // The format follows the extension so the gif case in the theory really feeds a
                // GIF source; any other name is saved as PNG.
                bitmap.Save(path, name.EndsWith(".gif") ? ImageFormat.Gif : ImageFormat.Png);
            }
            return path;
        }

        private void Run(params string[] args)
        {
            TextWriter oldOut = Console.Out;
            TextWriter oldError = Console.Error;
            StringWriter outWriter = new StringWriter();
            StringWriter errorWriter = new StringWriter();
            Console.SetOut(outWriter);
            Console.SetError(errorWriter);
            try
            {
                // Main's string array is passed as the single element of the parameter array, and
                // an exception thrown by Main surfaces wrapped in TargetInvocationException, which
                // the last test depends on.
                Assembly.Load("SizeGenerator").EntryPoint.Invoke(null, new object[] { args });
            }
            finally
            {
                // Restoring the writers in finally keeps a throwing run from leaving later tests
                // writing into this test's StringWriters, and the captured text is still kept.
                Console.SetOut(oldOut);
                Console.SetError(oldError);
                output = outWriter.ToString();
                error = errorWriter.ToString();
            }
        }

        [Fact]
        public void NoArgumentsPrintsTheTwoUsageLines()
        {
            Run();

            string[] lines = output.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(2, lines.Length);
            Assert.StartsWith("SizeGenerator.exe original_file_name start_width end_width interval <mask>", lines[0]);
            Assert.StartsWith("Mask examples: ", lines[1]);
            Assert.Equal("", error);
        }

        [Fact]
        public void ImageFilePrintsWidthAndHeight()
        {
            Run(DrawImage());

            Assert.Contains("Width: 400" + Environment.NewLine, output);
            Assert.Contains("Height: 300" + Environment.NewLine, output);
            Assert.Equal("", error);
        }

        [Fact]
        public void MissingFilePrintsAnErrorLine()
        {
            string path = Path.Combine(folder, "missing.png");

            Run(path);

            Assert.StartsWith("Cannot get information of file: " + path + ", details: ", error);
            Assert.DoesNotContain("Width:", output);
        }

        [Theory]
        [InlineData("photo.png", null, "{0}.jpg")]
        [InlineData("photo.png", "logo{res}.png", "logo{0}.png")]
        [InlineData("photo.gif", "{res}.png", "{0}.png")]
        public void ResizeWritesEachWidthInTheMasksFormat(string source, string mask, string name)
        {
            string input = DrawImage(source);
            ImageFormat format = name.EndsWith(".jpg") ? ImageFormat.Jpeg : ImageFormat.Png;

            // The test expects widths 100, 150 and 200 from these arguments.
            Run(mask == null ? new[] { input, "200", "100", "50" } : new[] { input, "200", "100", "50", mask });

            Assert.Equal("", error);
            // Heights keep the 4:3 ratio of the source: 150 * 300 / 400 is 112.5, and the test
            // expects 112, with the fraction dropped.
            foreach (int[] size in new[] { new[] { 100, 75 }, new[] { 150, 112 }, new[] { 200, 150 } })
            {
                // The {0} in the name takes the width, so "logo{0}.png" becomes logo150.png;
                // disposing the image releases the file before Dispose deletes the folder.
                using (Image image = Image.FromFile(Path.Combine(folder, string.Format(name, size[0]))))
                {
                    Assert.Equal(format, image.RawFormat);
                    Assert.Equal(size[0], image.Width);
                    Assert.Equal(size[1], image.Height);
                }
            }
        }

        [Fact]
        public void UnknownMaskExtensionThrowsAndWritesNoFile()
        {
            string input = DrawImage();

            TargetInvocationException thrown = Assert.Throws<TargetInvocationException>(() => Run(input, "100", "200", "50", "{res}.xyz"));

            Assert.IsType<ArgumentException>(thrown.InnerException);
            Assert.Equal("Unknown image format: xyz", thrown.InnerException.Message);
            // Only the source remains, so nothing was written before the exception.
            Assert.Equal(new[] { input }, Directory.GetFiles(folder));
        }
    }
}
