/*
 * Holds document extension constants, written with a leading dot, and GetImageFormat.
 * GetImageFormat decodes a byte array with System.Drawing and maps the image's RawFormat to the
 * matching ImageFormat.
 */
using ElnoLix.BL.Workflows.Domain;
using System;
using System.IO;

namespace ElnoLix.BL.Utilities
{
    using System.Drawing.Imaging;

    public static class DocumentExtensions
    {
        public const string PDF = ".pdf";
        public const string DOC = ".doc";
        public const string DOCX = ".docx";

        public static ImageFormat GetImageFormat(byte[] imgByteArr)
        {
            using (MemoryStream ms = new MemoryStream(imgByteArr))
            {
                // FromStream throws an ArgumentException when the bytes are not an image that
                // System.Drawing can read.
                var img = System.Drawing.Image.FromStream(ms);

                // The formats are checked in a fixed order. RawFormat.Equals compares the format
                // Guids, so the first matching static wins.
                if (img.RawFormat.Equals(ImageFormat.Jpeg))
                    return ImageFormat.Jpeg;

                if (img.RawFormat.Equals(ImageFormat.Bmp))
                    return ImageFormat.Bmp;

                if (img.RawFormat.Equals(ImageFormat.Png))
                    return ImageFormat.Png;

                if (img.RawFormat.Equals(ImageFormat.Emf))
                    return ImageFormat.Emf;

                if (img.RawFormat.Equals(ImageFormat.Exif))
                    return ImageFormat.Exif;

                if (img.RawFormat.Equals(ImageFormat.Gif))
                    return ImageFormat.Gif;

                if (img.RawFormat.Equals(ImageFormat.Icon))
                    return ImageFormat.Icon;

                if (img.RawFormat.Equals(ImageFormat.MemoryBmp))
                    return ImageFormat.MemoryBmp;

                if (img.RawFormat.Equals(ImageFormat.Tiff))
                    return ImageFormat.Tiff;

                // Any format not matched above, not only WMF, comes back as Wmf.
                return ImageFormat.Wmf;
            }
        }
    }
}
