/*
 * Checks RenamingService on real files in temporary folders: previewing, renaming on disk,
 * refusing clashing names and taking the creation date from EXIF or from the file.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace MassFileRenamer.Tests
{
    public class RenamingServiceTests : TempFolderTest
    {
        private readonly RenamingService _service = new RenamingService();

        [Fact]
        public void Preview_NumbersPerFolderAndChangesNothing()
        {
            var big = MakeFolder("a", Enumerable.Range(0, 10).Select(i => $"f{i}.txt").ToArray());
            var small = MakeFolder("b", "x.jpg", "y.jpg");

            // The small folder is passed first, yet its names come last, because files are ordered
            // by folder with "a" before "b". Numbers restart per folder and are padded to its file
            // count, so ten files give 01 to 10 and two give 1 and 2.
            var names = _service.GeneratePreview(FilesOf(small, big), "{номер}_{оригинальное_имя}");

            var expected = Enumerable.Range(0, 10).Select(i => $"{i + 1:D2}_f{i}.txt").Concat(new[] { "1_x.jpg", "2_y.jpg" });
            Assert.Equal(expected, names);
            Assert.Equal(new[] { "x.jpg", "y.jpg" }, NamesIn(small));
        }

        [Fact]
        public void Rename_PutsNewNamesOnDisk()
        {
            var folder = MakeFolder("a", "one.txt", "two.txt");

            // The template has no extension, so each new name keeps .txt.
            var results = _service.RenameFiles(FilesOf(folder), "photo_{номер}");

            Assert.Equal(new[] { "one.txt", "two.txt" }, results.Select(r => r.OldName));
            Assert.Equal(new[] { "photo_1.txt", "photo_2.txt" }, NamesIn(folder));
        }

        [Fact]
        public void Rename_RefusesAndRenamesNothing_WhenNamesClash()
        {
            var folder = MakeFolder("a", "a.txt", "b.txt", "taken.txt");

            // Two files of one folder would get the same name
            Assert.Throws<InvalidOperationException>(() => _service.RenameFiles(FilesOf(folder), "same"));
            // A file outside the batch already holds the new name
            var conflict = Assert.Throws<InvalidOperationException>(() => _service.RenameFiles(FilesOf(folder).Take(1).ToList(), "taken"));

            Assert.Contains("уже существует", conflict.Message);
            // Neither refused call renamed anything.
            Assert.Equal(new[] { "a.txt", "b.txt", "taken.txt" }, NamesIn(folder));
        }

        [Fact]
        public void Preview_TakesCreationDateFromExifOrFile()
        {
            var folder = MakeFolder("a", "note.txt");
            File.WriteAllBytes(Path.Combine(folder, "photo.jpg"), JpegTakenOn("2019:07:15 10:20:30"));
            // A text file has no EXIF, so its date comes from the file's creation time.
            var noteDate = File.GetCreationTime(Path.Combine(folder, "note.txt")).ToString("yyyy-MM-dd");

            var names = _service.GeneratePreview(FilesOf(folder), "{дата_создания}_{оригинальное_имя}");

            // note.txt sorts before photo.jpg, and the EXIF value 2019:07:15 10:20:30 becomes
            // 2019-07-15.
            Assert.Equal(new[] { $"{noteDate}_note.txt", "2019-07-15_photo.jpg" }, names);
        }

        /// <summary>
        /// A minimal JPEG whose EXIF holds only DateTimeOriginal (tag 0x9003).
        /// </summary>
        private static byte[] JpegTakenOn(string dateTaken)
        {
            using var stream = new MemoryStream();
            using var writer = new BinaryWriter(stream);
            // The length 72 counts its own two bytes, the six-byte Exif marker and 64 bytes of
            // TIFF data: 8 for the header, 18 for each IFD and 20 for the date.
            writer.Write(new byte[] { 0xFF, 0xD8, 0xFF, 0xE1, 0, 72 });              // SOI, APP1 and its length
            writer.Write("Exif\0\0II*\0"u8.ToArray());                                // Exif header, little-endian TIFF
            writer.Write(8);                                                          // IFD0 at offset 8
            // IFD0 holds one entry, the Exif sub-IFD pointer (LONG, count 1), at TIFF offset 26,
            // right after IFD0's 18 bytes, and then no next IFD.
            writer.Write((ushort)1); writer.Write((ushort)0x8769); writer.Write((ushort)4); writer.Write(1); writer.Write(26); writer.Write(0);
            // The sub-IFD holds DateTimeOriginal as 20 ASCII bytes at offset 44, so the date must
            // be 19 characters for the offsets and the length to hold.
            writer.Write((ushort)1); writer.Write((ushort)0x9003); writer.Write((ushort)2); writer.Write(20); writer.Write(44); writer.Write(0);
            writer.Write(System.Text.Encoding.ASCII.GetBytes(dateTaken + "\0"));
            writer.Write(new byte[] { 0xFF, 0xD9 });                                  // EOI
            return stream.ToArray();
        }
    }
}
