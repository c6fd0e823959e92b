/*
 * Gives each test class instance its own temp folder for source and output zips, which Dispose
 * deletes recursively.
 */
using System.IO.Compression;
using System.Text;

namespace SCORM_Multi_Language_Wrapper.Tests
{
    /// <summary>
    /// Writes small zips for the tests into a temp folder that is deleted afterwards.
    /// </summary>
    public sealed class TestZip : IDisposable
    {
        public string Folder { get; } = Directory.CreateTempSubdirectory("scorm_tests_").FullName;

        public string Make(string name, params (string Path, string Content)[] entries)
        {
            string zipPath = Path.Combine(Folder, name);
            // Create mode needs a file name not yet used in Folder, so each test gives its zips
            // distinct names.
            using var archive = ZipFile.Open(zipPath, ZipArchiveMode.Create);
            foreach (var (path, content) in entries)
            {
                // Entry names are stored as given, including ../ paths, and the text is written as
                // UTF-8, which Read's StreamReader decodes.
                using var writer = new StreamWriter(archive.CreateEntry(path).Open(), Encoding.UTF8);
                writer.Write(content);
            }
            return zipPath;
        }

        public static string Read(ZipArchive archive, string entryName)
        {
            using var reader = new StreamReader(archive.GetEntry(entryName)!.Open());
            return reader.ReadToEnd();
        }

        public void Dispose() => Directory.Delete(Folder, recursive: true);
    }
}
