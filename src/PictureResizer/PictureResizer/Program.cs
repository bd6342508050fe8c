/*
 * A command-line tool that prints an image's width and height and, when given start, end and step
 * widths, writes resized copies next to the original. Main reports the dimensions first, then
 * reads the numeric arguments and uses GetImageFormat to choose an output encoder from the
 * file-name mask. It then loops over the widths, redrawing the source at each one with a height
 * scaled to keep the aspect ratio. Each pass loads and disposes its own copy of the source, so an
 * error at one width is reported and the loop carries on.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;

namespace PictureResizer
{
    class Program
    {
        static void Main(string[] args)
        {
            //if there is at least one parameter, display the header information about the image with path as the first parameter
            //if there are at least 4 parameters, resize the image with path as the first parameter from the start width (second parameter) to the end width (third parameter) in steps of the interval (fourth parameter)

            Console.WriteLine("SizeGenerator.exe original_file_name start_width end_width interval <mask>");
            Console.WriteLine("Mask examples: logo{res}.jpg, {res}.png, wap_logo{res}.png, where {res} will be replaced by the resolution");
            if (args.Length >= 1)
            {
                Image infoImage = null;
                try
                {
                    try
                    {
                        infoImage = Image.FromFile(args[0]);
                        Console.WriteLine("Width: " + infoImage.Width);
                        Console.WriteLine("Height: " + infoImage.Height);
                    }
                    catch (Exception ex)
                    {
                        Console.Error.WriteLine("Cannot get information of file: " + args[0] + ", details: " + ex);
                    }
                }
                finally
                {
                    if (infoImage != null)
                    {
                        infoImage.Dispose();
                    }
                }
            }

            if (args.Length < 4)
            {
                return;
            }

            string mask = "{res}.jpg";

            string inputFile = args[0];
            int start = int.Parse(args[1]);
            int end = int.Parse(args[2]);
            int interval = int.Parse(args[3]);

            // The swap makes the loop always count upward, so arguments 800 100 100 run the same
            // widths as 100 800 100.
            if (start > end)
            {
                int tmp = end;
                end = start;
                start = tmp;
            }

            if (args.Length >= 5)
            {
                mask = args[4];
            }

            // The encoder is found before any image is opened, and this call sits outside the try
            // blocks, so an unknown extension stops the program with an ArgumentException.
            ImageFormat format = GetImageFormat(mask);

            Image img = null;
            try
            {
                try
                {
                    string directory = Path.GetDirectoryName(inputFile);

                    img = Image.FromFile(inputFile);

                    int originalWidth = img.Width;
                    int originalHeight = img.Height;

                    // The end width is included: 100 300 50 gives widths 100, 150, 200, 250 and
                    // 300.
                    for (float i = start; i <= end; i += interval)
                    {
                        Graphics graphics = null;
                        Image imgInput = null;
                        Bitmap bmpTarget = null;

                        try
                        {
                            imgInput = Image.FromFile(inputFile);
                            // The height is truncated to a whole pixel, then held as a float. For
                            // a 1000x750 source at i = 200, the ratio is 0.2 and the height is
                            // 150.
                            float ratio = i / originalWidth;
                            float height = (int)(originalHeight * ratio);
                            // GDI+ cannot create a Graphics object on an indexed-palette bitmap,
                            // so such sources get a 32bpp ARGB target, while other sources keep
                            // their own pixel format.
                            bmpTarget = new Bitmap((int)i, (int)height, (img.PixelFormat & PixelFormat.Indexed) != 0 ? PixelFormat.Format32bppArgb : img.PixelFormat);
                            graphics = Graphics.FromImage(bmpTarget);
                            graphics.SmoothingMode = SmoothingMode.AntiAlias;
                            graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                            graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;
                            // The whole source rectangle is drawn into the target rectangle, which
                            // does the scaling.
                            graphics.DrawImage(imgInput, new Rectangle(0, 0, (int)i, (int)height), 0, 0, originalWidth, originalHeight, GraphicsUnit.Pixel);

                            // The width text replaces {res}, so the default mask at width 200
                            // writes 200.jpg into the source's directory.
                            string fileName = Path.Combine(directory, mask.Replace("{res}", i.ToString()));

                            Console.WriteLine("Generating file " + fileName + " with " + i + " X " + height + " pixels");

                            bmpTarget.Save(fileName, format);
                        }
                        catch (Exception ex)
                        {
                            Console.Error.WriteLine("Error generating width of " + i + " pixels, " + ex);
                        }
                        finally
                        {
                            // The Graphics object is released before the bitmap it draws on.
                            if (graphics != null)
                            {
                                graphics.Dispose();
                            }

                            if (bmpTarget != null)
                            {
                                bmpTarget.Dispose();
                            }

                            if (imgInput != null)
                            {
                                imgInput.Dispose();
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine("Oooops. Cannot complete your operation: " + ex);
                }
            }
            finally
            {
                if (img != null)
                {
                    img.Dispose();
                }
            }
        }

        private static ImageFormat GetImageFormat(string mask)
        {
            // With the extension lowercased and the dot removed, "photo.PNG" yields "png".
            string imageExtension = Path.GetExtension(mask).ToLower().Replace(".", "");
            // ImageFormat has a Jpeg property but none named jpg, so both spellings are mapped
            // here.
            if (imageExtension.Equals("jpg") || imageExtension.Equals("jpeg"))
            {
                return ImageFormat.Jpeg;
            }
            else
            {
                // Other extensions are matched case-insensitively against ImageFormat's public
                // static properties, so "png" resolves to ImageFormat.Png.
                PropertyInfo formatProperty = typeof(ImageFormat).GetProperty(imageExtension, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
                // A static property of some other type with a matching name is rejected the same
                // way as an unknown name.
                if (formatProperty == null || formatProperty.PropertyType != typeof(ImageFormat))
                {
                    throw new ArgumentException("Unknown image format: " + imageExtension);
                }
                return (ImageFormat)formatProperty.GetValue(null, null);
            }
        }
    }
}
