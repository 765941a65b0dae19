/*
 * Tests ZipManager on archives written with SharpZipLib: zipping and unzipping a folder, reading a
 * UTF-16 entry as text, extracting a single entry, refusing entry names that climb out of the
 * target, failing on an entry shorter than its header claims, and replacing a file inside an
 * archive. Each test instance gets its own random folder under TestEnv.Root, so archives from
 * different tests never collide.
 */
using System.IO;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace SimStore.Tests
{
    public class ZipManagerTests
    {
        /// <summary>
        /// Path.GetRandomFileName gives every test instance a separate folder.
        /// </summary>
        private readonly string dir = Path.Combine(TestEnv.Root, "zip", Path.GetRandomFileName());

        /// <summary>
        /// Entries are written in the given order; disposing the stream finishes the archive before
        /// its path is returned.
        /// </summary>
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

            // getScenarioOrPatientFile returns the name of the archive's scenario file, here the
            // top-level case.scx.
            Assert.True(ZipManager.get().zipFolder(source, zip));
            Assert.Equal("case.scx", ZipManager.get().getScenarioOrPatientFile(zip));
            string target = Path.Combine(dir, "target");
            Assert.True(ZipManager.get().unZipFile(zip, target));

            Assert.Equal("scenario", File.ReadAllText(Path.Combine(target, "case.scx")));
            Assert.Equal("notes", File.ReadAllText(Path.Combine(target, "sub", "notes.txt")));
            // A source folder that does not exist makes zipFolder return false.
            Assert.False(ZipManager.get().zipFolder(Path.Combine(dir, "missing"), zip));
        }

        [Fact]
        public void ReadsAUtf16EntryAcrossOddReads()
        {
            // Long enough that the 2048-byte reads split characters.
            string text = new string('é', 1500) + "\r\nend ✓";
            // a.txt comes first, so the reader must find info.txt by name; Encoding.Unicode stores
            // it as UTF-16 little-endian.
            string zip = MakeZip(("a.txt", Encoding.UTF8.GetBytes("other")), ("info.txt", Encoding.Unicode.GetBytes(text)));

            // The expected text has CRLF turned into LF; an absent entry gives null.
            Assert.Equal(text.Replace("\r\n", "\n"), ZipManager.get().readEntryFromArchive(zip, "info.txt"));
            Assert.Null(ZipManager.get().readEntryFromArchive(zip, "none.txt"));
        }

        [Fact]
        public void ExtractsOneFileAndRefusesANameThatClimbsOut()
        {
            string zip = MakeZip(("data/a.patient", Encoding.UTF8.GetBytes("patient")), ("../evil.txt", Encoding.UTF8.GetBytes("x")));
            string target = Path.Combine(dir, "one");

            // Given the folder "data", the entry data/a.patient is found and written directly into
            // target, without a data subfolder.
            Assert.True(ZipManager.get().getFileFromZipArchive(zip, "a.patient", target, "data"));
            Assert.Equal("patient", File.ReadAllText(Path.Combine(target, "a.patient")));

            // "../evil.txt" would resolve to dir itself, so the next line checks that nothing was
            // written there.
            Assert.False(ZipManager.get().getFileFromZipArchive(zip, "../evil.txt", target));
            Assert.False(File.Exists(Path.Combine(dir, "evil.txt")));
            Assert.Contains("outside the target folder", ZipManager.get().getLatestErrorMessage());

            // An entry that is not in the archive makes extraction return false.
            Assert.False(ZipManager.get().getFileFromZipArchive(zip, "missing.txt", target));

            // Unzipping the whole archive fails on the entry that climbs out; a folder entry is
            // no failure.
            Assert.False(ZipManager.get().unZipFile(zip, Path.Combine(dir, "all")));
            Assert.Contains("outside the target folder", ZipManager.get().getLatestErrorMessage());
            // The "data/" entry is a folder entry; the extraction into the same "all" folder
            // succeeds.
            Assert.True(ZipManager.get().unZipFile(MakeZip(("data/", new byte[0]), ("data/a.txt", new byte[] { 65 })), Path.Combine(dir, "all")));
        }

        [Fact]
        public void AnEntryShorterThanItsSizeFailsToExtract()
        {
            Directory.CreateDirectory(dir);
            string zip = Path.Combine(dir, "short.zip");
            // With Zip64 off, both headers carry 4-byte size fields at fixed offsets; the size is
            // declared before the data is written.
            using (var s = new ZipOutputStream(File.Create(zip)) { UseZip64 = UseZip64.Off })
            {
                s.PutNextEntry(new ZipEntry("a.txt") { Size = 7 });
                s.Write(Encoding.UTF8.GetBytes("patient"), 0, 7);
            }
            byte[] data = File.ReadAllBytes(zip);
            // Both headers claim 70 bytes where 7 are stored.
            for (int i = 0; i + 4 <= data.Length; i++)
            {
                // Every byte offset is checked for the ZIP local-header and central-directory
                // signatures.
                uint signature = System.BitConverter.ToUInt32(data, i);
                if (signature == 0x04034b50 || signature == 0x02014b50)
                {
                    // Offset 22 in the local header and 24 in the central header hold the
                    // uncompressed size; 7 fits in the low byte, so writing 70 there changes the
                    // claimed size to 70.
                    data[i + (signature == 0x04034b50 ? 22 : 24)] = 70;
                }
            }
            File.WriteAllBytes(zip, data);

            // Running on a task with a ten-second wait turns a hang into a failed assert instead
            // of a stuck test run.
            var extract = System.Threading.Tasks.Task.Run(() => ZipManager.get().getFileFromZipArchive(zip, "a.txt", Path.Combine(dir, "short")));
            Assert.True(extract.Wait(10000));
            Assert.False(extract.Result);
        }

        [Fact]
        public void ReplacesAFileInTheArchive()
        {
            string zip = MakeZip(("notes.txt", Encoding.Unicode.GetBytes("old")));
            string replacement = Path.Combine(dir, "notes.txt");
            // WriteAllText with Encoding.Unicode writes a byte-order mark first, which is why the
            // read-back text is trimmed of U+FEFF.
            File.WriteAllText(replacement, "new", Encoding.Unicode);

            Assert.True(ZipManager.get().replaceFileInZip(zip, replacement));

            Assert.Equal("new", ZipManager.get().readEntryFromArchive(zip, "notes.txt").TrimStart('\uFEFF'));
            // An archive path that does not exist makes the replacement return false.
            Assert.False(ZipManager.get().replaceFileInZip(Path.Combine(dir, "none.zip"), replacement));
        }
    }
}
