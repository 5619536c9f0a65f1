/*
 * Runs Program.Main end to end by swapping the console for string readers and writers, then checks
 * the printed lines and the files left on disk.
 */
using System;
using System.IO;
using Xunit;

namespace MassFileRenamer.Tests
{
    public class ProgramTests : TempFolderTest
    {
        [Fact]
        public void Main_RenamesThenUndoes_FromCommandsOnInput()
        {
            var folder = MakeFolder("a", "a.txt", "b.txt");
            var output = new StringWriter();
            Console.SetOut(output);
            // The second "отменить" has nothing left to undo. Its error is printed rather than
            // ending Main, which still returns 0.
            Console.SetIn(new StringReader("переименовать {номер}\nотменить\nотменить\nвыход\n"));

            Assert.Equal(0, Program.Main(new[] { folder }));

            Assert.Contains("a.txt -> 1.txt", output.ToString());
            Assert.Contains("b.txt -> 2.txt", output.ToString());
            Assert.Contains("Нет операций для отмены", output.ToString());
            Assert.Equal(new[] { "a.txt", "b.txt" }, NamesIn(folder));
        }

        [Fact]
        public void Main_UndoesFilesRenamedBeforeARenameFailed()
        {
            // A folder named like the second new name stops the batch after the first file
            var folder = MakeFolder("a", "a.txt", "b.txt");
            // GetFiles lists only files, so this folder stays outside the batch but blocks the
            // name 2.txt.
            Directory.CreateDirectory(Path.Combine(folder, "2.txt"));
            Console.SetOut(new StringWriter());
            // Input ends without "выход", and the null from ReadLine ends the loop.
            Console.SetIn(new StringReader("переименовать {номер}\nотменить\n"));

            Program.Main(new[] { folder });

            Assert.Equal(new[] { "a.txt", "b.txt" }, NamesIn(folder));
        }

        [Fact]
        public void Main_ExitsWithUsage_WithoutAnExistingFolder()
        {
            Console.SetOut(new StringWriter());

            // An empty list and a missing folder both give the usage exit code.
            Assert.Equal(1, Program.Main(Array.Empty<string>()));
            Assert.Equal(1, Program.Main(new[] { Path.Combine(Root, "missing") }));
        }
    }
}
