using System;
using System.IO;
using System.Text;

namespace MassFileRenamer
{
    /// <summary>
    /// Parser for renaming templates.
    /// </summary>
    public class TemplateParser
    {
        /// <summary>
        /// Fixed at construction, so every file parsed by this instance gets the same {дата} and
        /// {время}.
        /// </summary>
        private readonly DateTime _operationDateTime;

        public TemplateParser(DateTime operationDateTime)
        {
            _operationDateTime = operationDateTime;
        }

        /// <summary>
        /// Parses the template and replaces tokens with actual values.
        /// </summary>
        public string ParseTemplate(string template, string originalFileName, int number, int totalFiles, DateTime? fileCreationDate = null)
        {
            if (string.IsNullOrEmpty(template))
            {
                // An empty template keeps the original name unchanged, extension included.
                return originalFileName;
            }

            var result = new StringBuilder(template);

            // Extract file extension
            var extension = Path.GetExtension(originalFileName);
            var originalNameWithoutExtension = Path.GetFileNameWithoutExtension(originalFileName);

            // Parse sequential number
            result.Replace("{номер}", FormatNumber(number, totalFiles));

            // Parse dates
            result.Replace("{дата}", _operationDateTime.ToString("yyyy-MM-dd"));
            // Hyphens keep colons out of the name, because the invalid-character check rejects ':'
            // on Windows.
            result.Replace("{время}", _operationDateTime.ToString("HH-mm-ss"));
            
            // Parse original filename (without extension)
            result.Replace("{оригинальное_имя}", originalNameWithoutExtension);
            
            // Parse file creation date (if available)
            if (fileCreationDate.HasValue)
            {
                result.Replace("{дата_создания}", fileCreationDate.Value.ToString("yyyy-MM-dd"));
            }
            else
            {
                // If no creation date available, replace with empty string
                result.Replace("{дата_создания}", "");
            }

            // Add extension if not already added by template
            var resultStr = result.ToString();
            // Any dot anywhere in the template suppresses the original extension. "{номер}" on
            // "photo.jpg" gives "03.jpg", but "{номер}.txt" gives "03.txt".
            if (!template.Contains(".") && !string.IsNullOrEmpty(extension))
            {
                resultStr += extension;
            }

            return resultStr;
        }

        /// <summary>
        /// Formats the sequential number with appropriate padding.
        /// </summary>
        private string FormatNumber(int number, int totalFiles)
        {
            // Determine padding based on total number of files
            int padLength = totalFiles.ToString().Length;
            // Width is the digit count of the total: 3 of 12 gives "03", and 3 of 100 gives "003".
            return number.ToString($"D{padLength}");
        }
    }
}
