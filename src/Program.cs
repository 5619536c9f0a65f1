/*
 * Runs a console loop over the folders given as arguments. Once each folder is known to exist, it
 * reads one command per line until "выход" or end of input, relists the files and then previews
 * names, renames through RenamingService or undoes through UndoManager. Results of each rename go
 * to the one UndoManager, whether the batch finished or was cut short by an error, so a later
 * "отменить" can revert them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace MassFileRenamer
{
    /// <summary>
    /// Console start: reads commands and runs preview, rename and undo on the files of the given folders.
    /// </summary>
    public static class Program
    {
        private const string Help = "Команды: просмотр <шаблон>, переименовать <шаблон>, отменить, выход. " +
                                    "Токены: {номер}, {дата}, {время}, {оригинальное_имя}, {дата_создания}";

        public static int Main(string[] args)
        {
            // One missing folder rejects the whole call, as does an empty argument list, and the
            // exit code is then 1.
            if (args.Length == 0 || !args.All(Directory.Exists))
            {
                Console.WriteLine("Использование: MassFileRenamer <папка> [<папка>...]");
                return 1;
            }

            // Both objects live for the whole loop, so an undo can reach a rename from an earlier
            // line.
            var renamingService = new RenamingService();
            var undoManager = new UndoManager();
            Console.WriteLine(Help);

            string? line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "выход")
            {
                // Splitting into at most two parts keeps spaces inside the template. For example,
                // "просмотр фото {номер}" gives the command "просмотр" and the template "фото
                // {номер}", and a bare command gets an empty template.
                var parts = line.Trim().Split(' ', 2);
                var template = parts.Length > 1 ? parts[1] : string.Empty;

                // Files are read anew for each command, in the order GeneratePreview returns their names
                var files = args.SelectMany(folder => new DirectoryInfo(folder).GetFiles())
                                .OrderBy(f => f.DirectoryName ?? "")
                                .ThenBy(f => f.FullName)
                                .ToList();

                try
                {
                    switch (parts[0])
                    {
                        case "просмотр":
                            var previewNames = renamingService.GeneratePreview(files, template);
                            // Pairs each file with the preview name at the same index.
                            for (int i = 0; i < files.Count; i++)
                            {
                                Console.WriteLine($"{files[i].Name} -> {previewNames[i]}");
                            }
                            break;
                        case "переименовать":
                            var results = renamingService.RenameFiles(files, template);
                            foreach (var result in results)
                            {
                                Console.WriteLine($"{result.OldName} -> {result.NewName}");
                            }
                            // Reached only when RenameFiles returns; a throw jumps to the catch
                            // below instead.
                            undoManager.SaveOperation(results);
                            break;
                        case "отменить":
                            undoManager.Undo();
                            Console.WriteLine("Последнее переименование отменено.");
                            break;
                        // Any other word, an empty line included, just reprints the help.
                        default:
                            Console.WriteLine(Help);
                            break;
                    }
                }
                catch (InvalidOperationException ex)
                {
                    // The error is shown and the loop goes on to the next line, so one failed
                    // command does not end the program.
                    Console.WriteLine(ex.Message);
                    // A rename that failed partway keeps the files renamed so far for undo
                    if (ex.Data[RenamingService.RenamedResultsKey] is List<RenameResult> renamed)
                    {
                        undoManager.SaveOperation(renamed);
                    }
                }
            }

            return 0;
        }
    }
}
