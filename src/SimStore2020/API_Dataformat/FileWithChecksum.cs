/*
 * Describes a file by name, size and checksum. FindFileURLs downloads it through the asset ref in
 * checksumFile.
 */
namespace SimStore.SimStore2020.API_Dataformat
{
   

    public class FileWithChecksum
    {
        public string checksum { get; set; }
        public ReferencedAttachmentFile checksumFile { get; set; }
        public long filesize { get; set; }
        public string name { get; set; }
    }
}
