namespace SimStore.SimStore2020.API_Dataformat
{
    /*
     * <field name="_type" title="_type" tooltip="Value must be &quot;attachment&quot;.">Attachment object referencing an existing file</field>
       */
    public class ReferencedAttachment
    {
        public string _type { get; set; }


        /// <summary>
        /// FindFileURLs downloads file.asset._ref when it is set; title is not used there.
        /// </summary>
        public ReferencedAttachmentFile file { get; set; }


        public string title { get; set; }

    }
}
