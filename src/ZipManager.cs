/*
 * Uses SharpZipLib to pack a folder into a zip file, unpack an archive, read a text entry, find
 * the scenario or patient file inside an archive and add a file to an archive. Callers reach one
 * shared instance through get(). The public methods report failure by returning false or null and
 * leave a text in latestErrorMessage, which getLatestErrorMessage returns. unZipFile first lists
 * file entries with a forward-only stream and then extracts each through getFileFromZipArchive,
 * which checks that the output stays inside the target folder. zipFolder walks the folder tree
 * recursively, using baseFolder to turn full paths into entry names.
 */
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SimStore
{
    //
    // ZIP Manager class
    //
    public class ZipManager
    {
        //
        // The singelton instance
        //
        private static ZipManager mInstance;

        /// <summary>
        /// Holds the message of the most recent failure; successful calls leave it unchanged, and
        /// because the instance is shared every caller sees the same value.
        /// </summary>
        private string latestErrorMessage = string.Empty;

        /// <summary>
        /// Full path of the folder being zipped, set by writeFolderToZip and used to cut entry
        /// names down to relative paths.
        /// </summary>
        private string baseFolder = string.Empty;

        private const string patientFileExt = ".patient";
        private const string scenarioFileExt = ".scx";

        //
        // Private constructor, to prevent public non-singleton initializing
        //
        private ZipManager()
        {
        }

        //
        // Return the singleton instance
        //
        public static ZipManager get()
        {
            // ZipStrings.CodePage is static library state, so this affects all later SharpZipLib
            // name handling, not only this instance; the check runs on every get call.
            if (System.Threading.Thread.CurrentThread.CurrentCulture.TextInfo.OEMCodePage == 1)
            {
                ZipStrings.CodePage = 437;
            }
            // Created on first use; later calls return the same instance.
            if (mInstance == null)
            {
                mInstance = new ZipManager();
            }
            return mInstance;
        }

        //
        // Create a compressed zip file, from a specified folder
        //
        public bool zipFolder(string _folderToZip, string _targetFileName)
        {
            DirectoryInfo directory = new DirectoryInfo(_folderToZip);
            // A missing source folder fails before any target file is created.
            if (!directory.Exists)
            {
                latestErrorMessage = "Zip folder failed: Source folder doesn't exists";
                return false;
            }

            try
            {
                //
                // Create zip with all files in folder
                //
                writeFolderToZip(directory, _targetFileName);
            }
            catch (Exception e)
            {
                // The target file is created before entries are added, so it may already exist
                // when this branch runs.
                latestErrorMessage = "Zip folder failed: " + e.Message;
                return false;
            }

            return true;
        }

        //
        // Uncompress zip file.
        //
        public bool unZipFile(string _sourceFileName, string _targetFolderPath)
        {
            FileInfo file = new FileInfo(_sourceFileName);
			if (!file.Exists)
			{
				latestErrorMessage = "Unzip file failed: Source file doesn't exists";
				return false;
			}

            // The first pass only collects the names of file entries and skips directory entries.
            ZipInputStream s = new ZipInputStream(File.OpenRead(_sourceFileName));
            ZipEntry theEntry;

            List<string> entries = new List<string>();

            try
            {
                //
                // Read what's in archive
                //
                while ((theEntry = s.GetNextEntry()) != null)
                {
                    // Folders are made as their files are extracted.
                    if (theEntry.IsFile)
                    {
                        entries.Add(theEntry.Name);
                    }
                }
            }
            catch (Exception e)
            {
                latestErrorMessage = "Unzip file failed: " + e.Message;
                return false;
            }
            finally
            {
                s.Close();
            }

            try
            {
                //
                // Release files, one by one in target folder
                //
                foreach (string entryName in entries)
                {
                    // getFileFromZipArchive has set latestErrorMessage.
                    if (!getFileFromZipArchive(_sourceFileName, entryName, _targetFolderPath))
                    {
                        // Extraction stops at the first failing entry, and the entries written
                        // before it stay in the target folder.
                        return false;
                    }
                }

            }
            catch (Exception e)
            {
                latestErrorMessage = "Unzip file failed: " + e.Message;
                return false;
            }

            // An archive with no file entries also ends here and reports success.
            return true;
        }


        //
        // Return file contents as string.
        //
        public string readEntryFromArchive(string _zipArchive, string fileToLookFor)
		{
			if (!File.Exists(_zipArchive))
			{
				latestErrorMessage = "Get Entry from zip archive error. Zip archive doesn't exists";
				return null;
			}

            var sb = new StringBuilder();
            var txtData = "";
			// Entries are decoded as UTF-16 little-endian, two bytes per code unit, so each chunk
			// passed to GetString must hold an even number of bytes.
			var encoding = System.Text.Encoding.Unicode;

            ZipInputStream s = new ZipInputStream(File.OpenRead(_zipArchive));
            ZipEntry theEntry;

			const int BufferLength = 2048;
			int bytesToRead = BufferLength;
			int extraBytes = 0;

			var buffer = new byte[BufferLength];
			try
            {
                //
                // Iterate archive content
                // 
                while ((theEntry = s.GetNextEntry()) != null)
                {
                    // Names are compared ordinally and case-sensitively, and only the first
                    // matching entry is read.
                    if (theEntry.Name.Equals(fileToLookFor))
                    {
                        while (true)
                        {
                            // Reading starts after any byte carried in buffer[0], and the count
                            // includes that byte; a read of zero leaves amountRead equal to
                            // extraBytes and ends the loop.
                            var amountRead = s.Read(buffer, extraBytes, bytesToRead) + extraBytes;
                            if (amountRead <= extraBytes)
                            {
                                break;
                            }

                            // With 2047 bytes read, 2046 are decoded and the last one moves to
                            // buffer[0]; the next read asks for 2047 bytes at offset 1, so the
                            // buffer still holds at most 2048.
                            if (amountRead % 2 == 1)
                            {
                                // odd number of bytes. put last byte in beginning for next iteration, process the rest
                                txtData = encoding.GetString(buffer,0,amountRead-1);
                                extraBytes = 1;
                                bytesToRead = BufferLength - 1;
                                buffer[0] = buffer[amountRead - 1];
                            }
                            else
                            {
                                txtData = encoding.GetString(buffer,0, amountRead);
                                extraBytes = 0;
                                bytesToRead = BufferLength;
                            }

							sb.Append(txtData);
						}

						// Decodes a byte still carried after the last read; with extraBytes at 0
						// this appends nothing.
						sb.Append(encoding.GetString(buffer, 0, extraBytes));
						return sb.ToString().Replace("\r\n", "\n");  // there might be errand CR LF combos in the file, make it Unix style
                    }
                }
            }
            catch (Exception e)
            {
                latestErrorMessage = "Error: " + e.Message;
                return null;
            }
            finally
            {
                s.Close();
            }

            // No entry has exactly this name, and null is returned without setting
            // latestErrorMessage.
            return null;
        }

        public bool isScenarioFile(string file)
        {
            // A case-sensitive suffix test on the name only; the file itself is not opened.
            return file.EndsWith(scenarioFileExt);
        }

        public bool isPatientFile(string file)
        {
            return file.EndsWith(patientFileExt);
        }

        public FileInfo getScenarioOrPatientFileInfo(string _zipArchive)
        {
            if (!File.Exists(_zipArchive))
            {
                latestErrorMessage = "Zip archive doesn't exists";
                return null;
            }

            ZipFile archive = null;
            try
            {
                archive = new ZipFile(_zipArchive);
                for (int i = 0; i < archive.Count; i++)
                {
                    // The FileInfo is built from the entry name only to read Name and Extension;
                    // it does not refer to a file on disk.
                    FileInfo f = new FileInfo(archive[i].Name);
                    // The first entry in archive order with either extension wins, and extensions
                    // are compared case-sensitively.
                    if (f.Extension == patientFileExt || f.Extension == scenarioFileExt)
                    {
                        archive.Close();
                        return f;
                    }
                }
            }
            catch (Exception e)
            {
                if (archive != null)
                {
                    archive.Close();
                }
                // Without a finally block here, the archive is closed separately on each exit
                // path.
                latestErrorMessage = "Error when reading zip archive: " + e.Message;
                return null;
            }
            if (archive != null)
            {
                archive.Close();
            }
            // Reached when no entry has either extension.
            latestErrorMessage = "No file found.";
            return null;
        }

        public string getScenarioOrPatientFile(string _zipArchive)
        {
            var info = getScenarioOrPatientFileInfo(_zipArchive);
            if (info == null)
                return null;
            // Returns only the file name, without any folder part the entry name had.
            return info.Name;
        }

        //
        // Extract a single file from an archive, to the targetFolder
        // Path based on the zipPath (if not blank), and fileToSearchFor, check if exists before and after
        //
        public bool getFileFromZipArchive(string _zipArchive, string fileToLookFor, string targetFolder, string zipPath = "")
        {
            if (!File.Exists(_zipArchive))
            {
                latestErrorMessage = "Get file from zip archive error. Zip archive doesn't exists";
                return false;
            }

            ZipFile archive = null;
            var entry = default(ZipEntry);
            FileStream fileToCreate = null;
            Stream inputStream = null;
            try
            {
                archive = new ZipFile(_zipArchive);
                string filePath = fileToLookFor;
                // zipPath is joined with a forward slash, the separator used for names inside the
                // archive, so data and a.scx give data/a.scx.
                if (zipPath.Length > 0)
                {
                    filePath = zipPath + "/" + fileToLookFor;
                }
                entry = archive.GetEntry(filePath);
                if (entry == null)
                {
                    archive.Close();
                    latestErrorMessage = "The file " + fileToLookFor + " wasn't found in archive";
                    return false;
                }
                else
                {
                    // the (non directory) entry is found in the archive and can be extracted...
                    string fullTargetFolder = Path.GetFullPath(targetFolder);
                    // The trailing separator makes the prefix test exact, so a target folder named
                    // out does not also accept a sibling named outside.
                    if (!fullTargetFolder.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    {
                        fullTargetFolder += Path.DirectorySeparatorChar;
                    }
                    string destinationPath = Path.GetFullPath(targetFolder + Path.DirectorySeparatorChar + fileToLookFor);
                    // Target C:\out with fileToLookFor ..\x.txt resolves to C:\x.txt, which does
                    // not start with C:\out\ and is refused before anything is written.
                    if (!destinationPath.StartsWith(fullTargetFolder, StringComparison.OrdinalIgnoreCase))
                    {
                        latestErrorMessage = "The file " + fileToLookFor + " would be extracted outside the target folder";
                        return false;
                    }
                    if (!Directory.Exists(targetFolder))
                    {
                        Directory.CreateDirectory(targetFolder);
                    }
                    // A plain file name has an empty directory part, so path is then just
                    // targetFolder.
                    string path = Path.Combine(targetFolder, Path.GetDirectoryName(fileToLookFor));
                    if (!Directory.Exists(path))
                    {
                        Directory.CreateDirectory(path);
                    }
                    // The output lies at targetFolder plus fileToLookFor, without the zipPath
                    // prefix, and FileMode.Create overwrites an existing file.
                    fileToCreate = new FileStream(targetFolder + Path.DirectorySeparatorChar + fileToLookFor, FileMode.Create, FileAccess.Write);
                    inputStream = archive.GetInputStream(entry);
                    var size = (int)entry.Size;
                    var readResult = 0;
                    // The whole entry is held in memory, in a buffer sized from the size recorded
                    // for the entry.
                    var buffer = new byte[size];
                    while (readResult < size)
                    {
                        // Read may return fewer bytes than asked, so the loop continues from
                        // readResult until the recorded size is filled.
                        int read = inputStream.Read(buffer, readResult, size - readResult);
                        // A truncated entry ends before its recorded size.
                        if (read <= 0)
                        {
                            throw new EndOfStreamException("The entry ends before its size");
                        }
                        readResult += read;
                    }
                    fileToCreate.Write(buffer, 0, size);
                }
            }
            catch (Exception e)
            {
                latestErrorMessage = "Error when reading file from archive: " + e.Message;
                return false;
            }
            finally
            {
                // All three streams are closed here on every path, including the returns inside
                // the try.
                if (fileToCreate != null)
                {
                    fileToCreate.Close();
                }
                if (inputStream != null)
                {
                    inputStream.Close();
                }
                if (archive != null)
                {
                    archive.Close();
                }
            }

            return true;
        }

        public bool replaceFileInZip(string _zipArchive, string fileToPutIn)
        {
            if (!File.Exists(_zipArchive))
            {
                latestErrorMessage = "Replace file in zip archive error. Zip archive doesn't exist. "+_zipArchive;
                return false;
            }

            ZipFile archive = null;
            try
            {
                archive = new ZipFile(_zipArchive);
                archive.BeginUpdate();
                // The file is stored at the archive root under its bare file name, whatever folder
                // it came from.
                archive.Add(fileToPutIn, Path.GetFileName(fileToPutIn));
                // CommitUpdate writes the pending change into the archive file on disk.
                archive.CommitUpdate();
            }
            catch (Exception e)
            {
                latestErrorMessage = "Error when adding file to archive: " + e.Message;
                return false;
            }
            finally
            {
                if (archive != null)
                {
                    archive.Close();
                }
            }

            return true;
        }

        /// <summary>
        /// Meaningful only after a call has returned false or null, since a success does not clear
        /// the previous message.
        /// </summary>
        public string getLatestErrorMessage()
        {
            return latestErrorMessage;
        }



        //
        // Add multiple files to zip archive
        //
        private void writeFolderToZip(DirectoryInfo _folder, string _targetFileName)
        {
            // Kept in a field so each recursive call can turn its folder into a path relative to
            // this root.
            baseFolder = _folder.FullName;
            ZipOutputStream zipper = new ZipOutputStream(File.Create(_targetFileName));
            try
            {
                writeFolderToZipRecursiveCall(_folder, zipper);
                // Finish writes the archive's central directory, and Close then releases the file.
                zipper.Finish();
            }
            finally
            {
                zipper.Close();
            }
        }

        //
        // Add files to zip in targetFolder
        //
        private void writeFolderToZipRecursiveCall(DirectoryInfo _folder, ZipOutputStream _zipStream)
        {
            // With baseFolder C:\data and folder C:\data\sub\x this gives \sub\x, which the loop
            // trims to sub\x; the root folder itself gives an empty string.
            string newFolder = _folder.FullName.Substring(baseFolder.Length);
            while (newFolder.StartsWith("" + Path.DirectorySeparatorChar))
            {
                newFolder = newFolder.Substring(1);
            }

            // copy files
            foreach (FileInfo f in _folder.GetFiles())
            {
                if (newFolder.Length > 0)
                {
                    // Entry names use the platform separator, such as sub\x\file.txt on Windows.
                    addToZip(f.FullName, newFolder + Path.DirectorySeparatorChar + f.Name, _zipStream);
                }
                else
                {
                    addToZip(f.FullName, f.Name, _zipStream);
                }
            }

            // go to sub folders
            foreach (DirectoryInfo f in _folder.GetDirectories())
            {
                // Subfolders are visited after the folder's own files, and a folder without files
                // adds no entry.
                writeFolderToZipRecursiveCall(f, _zipStream);
            }
        }

        //
        // Read single file, and add to zip entry
        //
        private void addToZip(string fileFrom, string entryName, ZipOutputStream _zipStream)
        {
            FileInfo fileMetaData = new FileInfo(fileFrom);

            // open file and read it's content
            FileStream file = new FileStream(fileFrom, FileMode.Open, FileAccess.Read);
            // The whole file is read into memory, and the loop repeats because Read may return
            // fewer bytes than asked.
            byte[] buffer = new byte[file.Length];
            int index = 0;
            while (index < file.Length)
            {
                index += file.Read(buffer, index, buffer.Length - index);
            }
            file.Close();

            // add zip entry
            ZipEntry entry = new ZipEntry(entryName);
            entry.DateTime = fileMetaData.LastWriteTime; //Specify the file date
            // The size is set before PutNextEntry so that the entry header carries it.
            entry.Size = fileMetaData.Length;

            _zipStream.PutNextEntry(entry);
            _zipStream.Write(buffer, 0, buffer.Length);
            _zipStream.CloseEntry();
        }

        //
        // Our subs for reading zip file content
        //
        private string readEntry(string _zipFileName, string _entryName)
        {
            return string.Empty;
        }

    }

}
