using System.IO;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace SimStore.Tests
{
    public class ZipManagerTests
    {
        private readonly string dir = Path.Combine(TestEnv.Root, "zip", Path.GetRandomFileName());

        private string MakeZip(params (string name, byte[] data)[] entries)
        {
            Directory.CreateDirectory(dir);
            string zip = Path.Combine(dir, "archive.zip");
            using (var s = new ZipOutputStream(File.Create(zip)))
            {
                foreach (var (name, data) in entries)
                {
                    s.PutNextEntry(new ZipEntry(name));
                    s.Write(data, 0, data.Length);
                }
            }
            return zip;
        }

        [Fact]
        public void ZipsAndUnzipsAFolder()
        {
            string source = Path.Combine(dir, "source");
            Directory.CreateDirectory(Path.Combine(source, "sub"));
            File.WriteAllText(Path.Combine(source, "case.scx"), "scenario");
            File.WriteAllText(Path.Combine(source, "sub", "notes.txt"), "notes");
            string zip = Path.Combine(dir, "out.zip");

            Assert.True(ZipManager.get().zipFolder(source, zip));
            Assert.Equal("case.scx", ZipManager.get().getScenarioOrPatientFile(zip));
            string target = Path.Combine(dir, "target");
            Assert.True(ZipManager.get().unZipFile(zip, target));

            Assert.Equal("scenario", File.ReadAllText(Path.Combine(target, "case.scx")));
            Assert.Equal("notes", File.ReadAllText(Path.Combine(target, "sub", "notes.txt")));
            Assert.False(ZipManager.get().zipFolder(Path.Combine(dir, "missing"), zip));
        }

        [Fact]
        public void ReadsAUtf16EntryAcrossOddReads()
        {
            // Long enough that the 2048-byte reads split characters.
            string text = new string('é', 1500) + "\r\nend ✓";
            string zip = MakeZip(("a.txt", Encoding.UTF8.GetBytes("other")), ("info.txt", Encoding.Unicode.GetBytes(text)));

            Assert.Equal(text.Replace("\r\n", "\n"), ZipManager.get().readEntryFromArchive(zip, "info.txt"));
            Assert.Null(ZipManager.get().readEntryFromArchive(zip, "none.txt"));
        }

        [Fact]
        public void ExtractsOneFileAndRefusesANameThatClimbsOut()
        {
            string zip = MakeZip(("data/a.patient", Encoding.UTF8.GetBytes("patient")), ("../evil.txt", Encoding.UTF8.GetBytes("x")));
            string target = Path.Combine(dir, "one");

            Assert.True(ZipManager.get().getFileFromZipArchive(zip, "a.patient", target, "data"));
            Assert.Equal("patient", File.ReadAllText(Path.Combine(target, "a.patient")));

            Assert.False(ZipManager.get().getFileFromZipArchive(zip, "../evil.txt", target));
            Assert.False(File.Exists(Path.Combine(dir, "evil.txt")));
            Assert.Contains("outside the target folder", ZipManager.get().getLatestErrorMessage());

            Assert.False(ZipManager.get().getFileFromZipArchive(zip, "missing.txt", target));
        }

        [Fact]
        public void ReplacesAFileInTheArchive()
        {
            string zip = MakeZip(("notes.txt", Encoding.Unicode.GetBytes("old")));
            string replacement = Path.Combine(dir, "notes.txt");
            File.WriteAllText(replacement, "new", Encoding.Unicode);

            Assert.True(ZipManager.get().replaceFileInZip(zip, replacement));

            Assert.Equal("new", ZipManager.get().readEntryFromArchive(zip, "notes.txt").TrimStart('\uFEFF'));
            Assert.False(ZipManager.get().replaceFileInZip(Path.Combine(dir, "none.zip"), replacement));
        }
    }
}
