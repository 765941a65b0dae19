/*
 * Groups attachment files with localized body and text blocks. FindFileURLs downloads each
 * attachment's asset ref.
 */
using System.Collections.Generic;

namespace SimStore.SimStore2020.API_Dataformat
{
    public class ReferencedAttachmentGroup
    {
        public List<ReferencedAttachmentFile> attachments { get; set; }


        public LocaleBlock body { get; set; }


        public LocaleBlock text { get; set; }

    }
}
