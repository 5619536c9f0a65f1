using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace MassFileRenamer
{
    /// <summary>
    /// Manager for undoing renaming operations.
    /// </summary>
    public class UndoManager
    {
        private Stack<List<RenameResult>> _undoStack;

        public UndoManager()
        {
            _undoStack = new Stack<List<RenameResult>>();
        }

        /// <summary>
        /// Saves a rename operation for potential undo.
        /// </summary>
        public void SaveOperation(List<RenameResult> results)
        {
            // An empty result is not saved, so it never replaces the operation already kept.
            if (results == null || results.Count == 0)
            {
                return;
            }
                
            // Only the latest operation is kept
            if (_undoStack.Count > 0)
            {
                _undoStack.Clear();  // Clear previous operations
            }
            
            // The list is copied because Undo removes entries from it, so the caller's list stays
            // intact.
            _undoStack.Push(new List<RenameResult>(results));
        }

        /// <summary>
        /// Checks if there's an operation to undo.
        /// </summary>
        public bool CanUndo()
        {
            return _undoStack.Count > 0;
        }

        /// <summary>
        /// Undoes the last rename operation.
        /// </summary>
        public void Undo()
        {
            if (!CanUndo())
            {
                throw new InvalidOperationException("Нет операций для отмены");
            }

            // Peek rather than Pop: if a step fails, the rest of the operation stays for a retry.
            // It is popped only after every record is undone.
            var lastOperation = _undoStack.Peek();

            // Reverse the operations
            foreach (var result in lastOperation.AsEnumerable().Reverse())
            {
                // Records run last-first. AsEnumerable selects the LINQ Reverse instead of
                // List.Reverse, which reorders in place. The LINQ Reverse buffers the list, so
                // removing records inside the loop is allowed.
                try
                {
                    // A record whose new path is gone is dropped without a move. For a case-only
                    // rename the old and new paths name the same file, so the occupancy check is
                    // skipped.
                    if (File.Exists(result.NewPath))
                    {
                        // Check if the original name is now occupied by another file
                        if (File.Exists(result.OldPath) && !result.OldPath.Equals(result.NewPath, StringComparison.OrdinalIgnoreCase))
                        {
                            // This exception is caught by the general handler below and rethrown
                            // with its message inside.
                            throw new InvalidOperationException($"Не удалось отменить переименование {result.NewName}: файл {result.OldName} уже существует.");
                        }
                        
                        File.Move(result.NewPath, result.OldPath);
                    }

                    // An undone record leaves the operation, so a failed undo can be retried for the rest
                    lastOperation.Remove(result);
                }
                catch (IOException ex) when (ex.Message.Contains("используется") || ex.Message.Contains("used by") || ex.Message.Contains("being used") || ex.HResult == -2147024864)
                {
                    throw new InvalidOperationException($"Не удалось отменить переименование {result.NewName}: файл занят другим процессом.");
                }
                catch (UnauthorizedAccessException)
                {
                    throw new InvalidOperationException($"Не удалось отменить переименование {result.NewName}: нет доступа к файлу.");
                }
                catch (Exception ex)
                {
                    throw new InvalidOperationException($"Ошибка при отмене переименования {result.NewName}: {ex.Message}");
                }
            }

            _undoStack.Pop();
        }
    }
}
