/*
 * Describes a scenario file in support material by title, size and checksum, together with its
 * file reference.
 */
namespace SimStore.SimStore2020.API_Dataformat
{
    public class SupportMaterialScenarioFile
    {
        public string checksum { get; set; }
        public long filesize { get; set; }
        public string title { get; set; }


        public ReferencedAttachmentFile file { get; set; }
    }

}
