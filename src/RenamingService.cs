using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace MassFileRenamer
{
    /// <summary>
    /// Result of a rename operation.
    /// </summary>
    public class RenameResult
    {
        public string OldPath { get; set; } = string.Empty;
        public string NewPath { get; set; } = string.Empty;
        public string OldName { get; set; } = string.Empty;
        public string NewName { get; set; } = string.Empty;
    }

    /// <summary>
    /// Service for batch file renaming operations.
    /// </summary>
    public class RenamingService
    {
        /// <summary>
        /// Key of the exception data that holds the files renamed before a rename failed, so they can be undone.
        /// </summary>
        public const string RenamedResultsKey = "RenamedResults";

        /// <summary>
        /// Generates a preview of new file names using the specified template.
        /// </summary>
        public List<string> GeneratePreview(List<FileInfo> files, string template)
        {
            // Null or empty input returns an empty list, so preview and rename handle the no-files
            // case the same way.
            if (files == null || files.Count == 0)
            {
                return new List<string>();
            }

            // One parser per call fixes {дата} and {время} for the whole batch. RenameFiles takes
            // its own timestamp, so these values can differ from the preview.
            var parser = new TemplateParser(DateTime.Now);
            var previewNames = new List<string>();

            // Group files by directory to handle them separately
            var filesByDirectory = files.GroupBy(f => f.DirectoryName ?? "").OrderBy(g => g.Key);

            // Directories are taken in key order and files by full path, the same order
            // RenameFiles uses, so each preview line matches the name that file will get. The
            // returned list follows this order, not the input order.
            foreach (var directoryGroup in filesByDirectory)
            {
                // Сортируем файлы в папке по полному пути для обеспечения последовательного порядка
                var directoryFiles = directoryGroup.OrderBy(f => f.FullName).ToList();
                // Numbering restarts at 1 in every directory, and its padding comes from that
                // directory's count: 12 files give 01 to 12.
                int totalInDirectory = directoryFiles.Count;

                // Process each file in the directory
                for (int i = 0; i < directoryFiles.Count; i++)
                {
                    var file = directoryFiles[i];
                    var fileCreationDate = ExifHelper.GetFileDateForTemplate(file.FullName, file.CreationTime);
                    var newName = parser.ParseTemplate(template, file.Name, i + 1, totalInDirectory, fileCreationDate);
                    previewNames.Add(newName);
                }
            }

            return previewNames;
        }

        /// <summary>
        /// Performs the actual renaming of files and returns the rename results.
        /// </summary>
        public List<RenameResult> RenameFiles(List<FileInfo> files, string template)
        {
            if (files == null || files.Count == 0)
            {
                return new List<RenameResult>();
            }

            // The grouping and sorting below must stay identical to GeneratePreview, or names and
            // numbers would drift from the preview.
            var parser = new TemplateParser(DateTime.Now);
            var results = new List<RenameResult>();

            // Group files by directory to handle them separately
            var filesByDirectory = files.GroupBy(f => f.DirectoryName ?? "").OrderBy(g => g.Key);
            var allOperations = new List<(FileInfo file, string newName)>();

            // First pass: prepare all operations and check for potential conflicts
            foreach (var directoryGroup in filesByDirectory)
            {
                // Сортируем файлы в папке по полному пути для обеспечения последовательного порядка
                var directoryFiles = directoryGroup.OrderBy(f => f.FullName).ToList();
                int totalInDirectory = directoryFiles.Count;

                // Process each file in the directory
                for (int i = 0; i < directoryFiles.Count; i++)
                {
                    var file = directoryFiles[i];
                    var fileCreationDate = ExifHelper.GetFileDateForTemplate(file.FullName, file.CreationTime);
                    var newName = parser.ParseTemplate(template, file.Name, i + 1, totalInDirectory, fileCreationDate);
                    var newPath = Path.Combine(file.DirectoryName ?? "", newName);

                    // Validate the new path
                    var validationError = ValidateRename(file, newPath);
                    // Every name is validated before any file moves, so one bad name leaves the
                    // whole batch untouched.
                    if (!string.IsNullOrEmpty(validationError))
                    {
                        throw new InvalidOperationException($"Ошибка валидации для файла {file.Name}: {validationError}");
                    }

                    allOperations.Add((file, newName));
                }
            }

            // Check for conflicts within each directory
            CheckForConflicts(allOperations);

            // Second pass: execute all rename operations
            foreach (var (file, newName) in allOperations)
            {
                var oldPath = file.FullName;
                var oldName = file.Name;
                var newPath = Path.Combine(file.DirectoryName ?? "", newName);

                // Files move one at a time with no rollback here. Each failure exception carries
                // the list renamed so far under RenamedResultsKey, so the caller can undo those
                // files.
                try
                {
                    file.MoveTo(newPath);
                    
                    results.Add(new RenameResult
                    {
                        OldPath = oldPath,
                        NewPath = newPath,
                        OldName = oldName,
                        NewName = newName
                    });
                }
                catch (IOException ex) when (ex.Message.Contains("используется") || ex.Message.Contains("used by") || ex.Message.Contains("being used") || ex.HResult == -2147024864)
                {
                    // A sharing failure is recognised by its message text in Russian or English,
                    // or by the listed HResult.
                    throw new InvalidOperationException($"Файл {oldName} занят другим процессом и не может быть переименован.") { Data = { [RenamedResultsKey] = results } };
                }
                catch (UnauthorizedAccessException)
                {
                    throw new InvalidOperationException($"Нет доступа к файлу {oldName}. Возможно, файл занят другим процессом.") { Data = { [RenamedResultsKey] = results } };
                }
                catch (Exception ex)
                {
                    // Any other failure keeps the underlying message in the new exception text.
                    throw new InvalidOperationException($"Ошибка при переименовании {oldName}: {ex.Message}") { Data = { [RenamedResultsKey] = results } };
                }
            }

            return results;
        }

        /// <summary>
        /// Validates a rename operation before executing it.
        /// </summary>
        /// <param name="file">The file to rename</param>
        /// <param name="newPath">The new path for the file</param>
        /// <returns>Error message if validation fails, null if valid</returns>
        private string? ValidateRename(FileInfo file, string newPath)
        {
            // Check for empty new name
            if (string.IsNullOrWhiteSpace(newPath))
            {
                return "Новое имя не может быть пустым";
            }

            // Check if the new name would be empty after path processing
            var fileName = Path.GetFileName(newPath);
            // A template ending in a directory separator gives a path with no file name part,
            // which is rejected here.
            if (string.IsNullOrWhiteSpace(fileName))
            {
                return "Новое имя файла не может быть пустым";
            }

            // Check for invalid characters in file name
            var invalidChars = Path.GetInvalidFileNameChars();
            if (fileName.IndexOfAny(invalidChars) >= 0)
            {
                return $"Имя файла содержит недопустимые символы: {string.Join(", ", invalidChars.Where(c => fileName.Contains(c)))}";
            }

            // Check if target file already exists (and it's not the same file)
            if (File.Exists(newPath) && !newPath.Equals(file.FullName, StringComparison.OrdinalIgnoreCase))
            {
                // This check reads the disk before any move, so a name still held by another file
                // in the batch counts as taken. The case-insensitive comparison lets a file keep
                // its own name or change only its case.
                return $"Файл с именем {fileName} уже существует";
            }

            return null; // Validation passed
        }

        /// <summary>
        /// Checks for potential conflicts where multiple files would be renamed to the same name.
        /// </summary>
        /// <param name="operations">List of rename operations to check</param>
        private void CheckForConflicts(List<(FileInfo file, string newName)> operations)
        {
            // Group operations by directory
            var operationsByDirectory = operations.GroupBy(op => op.file.DirectoryName ?? "");
            
            // Names are compared case-insensitively, so "A.txt" and "a.txt" in one folder
            // conflict, but equal names in different folders do not. This throws before any file
            // moves.
            foreach (var directoryGroup in operationsByDirectory)
            {
                // Check for duplicate new names within the same directory
                var duplicateNewNames = directoryGroup.GroupBy(op => op.newName, StringComparer.OrdinalIgnoreCase)
                                                      .Where(g => g.Count() > 1)
                                                      .ToList();
                
                if (duplicateNewNames.Any())
                {
                    var duplicateList = string.Join(", ", duplicateNewNames.Select(g => g.Key));
                    throw new InvalidOperationException($"Обнаружены конфликты имен в папке {directoryGroup.Key}. Несколько файлов будут переименованы в одно имя: {duplicateList}");
                }
            }
        }
    }
}
