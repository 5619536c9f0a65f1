using System;
using System.IO;
using System.Linq;
using MetadataExtractor;
using MetadataExtractor.Formats.Exif;

namespace MassFileRenamer
{
    /// <summary>
    /// Reads the date a file stands for in the {дата_создания} token.
    /// </summary>
    public static class ExifHelper
    {
        /// <summary>
        /// Returns the EXIF date taken of a photo, or the given date for any other file.
        /// </summary>
        public static DateTime? GetFileDateForTemplate(string filePath, DateTime fallbackDate)
        {
            // Only image-format and file-access errors are caught here; any other exception
            // reaches the caller.
            try
            {
                // Only the first Exif SubIFD directory is checked. A file without it, or without
                // DateTimeOriginal, gets fallbackDate.
                var exif = ImageMetadataReader.ReadMetadata(filePath).OfType<ExifSubIfdDirectory>().FirstOrDefault();
                if (exif != null && exif.TryGetDateTime(ExifDirectoryBase.TagDateTimeOriginal, out var dateTaken))
                {
                    return dateTaken;
                }
            }
            catch (Exception ex) when (ex is ImageProcessingException || ex is IOException || ex is UnauthorizedAccessException)
            {
                // Not an image or unreadable: the given date is used
            }

            return fallbackDate;
        }
    }
}
