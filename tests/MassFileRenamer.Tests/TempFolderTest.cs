using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace MassFileRenamer.Tests
{
    /// <summary>
    /// Base of the tests that work on files in a temporary folder, deleted afterwards.
    /// </summary>
    public abstract class TempFolderTest : IDisposable
    {
        /// <summary>
        /// The GUID name keeps test instances and repeated runs apart. Each test instance creates
        /// its own folder here.
        /// </summary>
        protected readonly string Root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "mfr-" + Guid.NewGuid().ToString("N"))).FullName;

        /// <summary>
        /// Creates the named files in a subfolder of the temporary folder and returns the subfolder.
        /// </summary>
        protected string MakeFolder(string name, params string[] fileNames)
        {
            var folder = Path.Combine(Root, name);
            // An existing folder is left as is, so a second call with the same name adds files to
            // it.
            Directory.CreateDirectory(folder);
            foreach (var fileName in fileNames)
            {
                File.WriteAllText(Path.Combine(folder, fileName), fileName);
            }
            return folder;
        }

        protected static List<FileInfo> FilesOf(params string[] folders)
        {
            // Not sorted: the order is whatever GetFiles returns.
            return folders.SelectMany(folder => new DirectoryInfo(folder).GetFiles()).ToList();
        }

        protected static string[] NamesIn(string folder)
        {
            // Ordinal sorting makes assertions independent of disk order. Subfolders are not
            // listed.
            return Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).ToArray()!;
        }

        public void Dispose()
        {
            // Recursive, so subfolders created by tests go too.
            Directory.Delete(Root, true);
        }
    }
}
