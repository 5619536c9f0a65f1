/*
 * Checks that UndoManager restores names after a real rename, refuses when nothing is saved, and
 * keeps a blocked operation for a retry.
 */
using System;
using System.IO;
using Xunit;

namespace MassFileRenamer.Tests
{
    public class UndoManagerTests : TempFolderTest
    {
        [Fact]
        public void Undo_BringsBackOldNames_AndThrowsWithNothingSaved()
        {
            // 2.txt keeps its name under {номер}; undoing it must not stop the undo of 0.txt
            var folder = MakeFolder("a", "0.txt", "2.txt");
            var undoManager = new UndoManager();
            undoManager.SaveOperation(new RenamingService().RenameFiles(FilesOf(folder), "{номер}"));
            Assert.Equal(new[] { "1.txt", "2.txt" }, NamesIn(folder));

            undoManager.Undo();

            Assert.Equal(new[] { "0.txt", "2.txt" }, NamesIn(folder));
            // The one saved operation was used up, so a second undo throws.
            Assert.Throws<InvalidOperationException>(() => undoManager.Undo());
        }

        [Fact]
        public void Undo_Throws_WhenOldNameIsTakenAgain_AndCanBeRetried()
        {
            var folder = MakeFolder("a", "old.txt");
            var undoManager = new UndoManager();
            undoManager.SaveOperation(new RenamingService().RenameFiles(FilesOf(folder), "new"));
            // Recreates old.txt so the undo finds its old name taken.
            MakeFolder("a", "old.txt");

            var error = Assert.Throws<InvalidOperationException>(() => undoManager.Undo());

            Assert.Contains("old.txt уже существует", error.Message);
            Assert.Equal(new[] { "new.txt", "old.txt" }, NamesIn(folder));

            File.Delete(Path.Combine(folder, "old.txt"));
            // The failed undo left the operation saved, so the retry restores old.txt once the
            // blocking file is gone.
            undoManager.Undo();
            Assert.Equal(new[] { "old.txt" }, NamesIn(folder));
        }
    }
}
