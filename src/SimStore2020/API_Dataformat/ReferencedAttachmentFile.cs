using System.IO;
using System.Text;

namespace SimStore.SimStore2020.API_Dataformat
{
    /*
     *         <field name="_type" title="_type" tooltip="Value must be &quot;file&quot;.">A file contains a reference to an existing file in the file library.</field>
        */
    public class ReferencedAttachmentFile
    {
        /// <summary>
        /// Nothing is rendered when asset or its _ref is null.
        /// </summary>
        public ReferencedAsset asset { get; set; }

        public void ToHTML(ScenarioSimplified scenario, StringBuilder sb)
        {
            if (asset != null)
            {
                if (asset._ref != null)
                {
                    // The file is looked up under "SupportMaterial_" plus the raw ref. Only the
                    // file name, without that prefix, is HTML-encoded for the link text.
                    string path = SimStore2020Manager.Get()._ContentManager.GetScenarioFile(scenario, "SupportMaterial_" + asset._ref);
                    string newtag = "<a target=_blank href=\"file:///" + path + "\">"
                                    + System.Net.WebUtility.HtmlEncode(Path.GetFileName(path.Replace("SupportMaterial_", ""))) + "</a>";
                    sb.Append(newtag);
                }
            }
        }
    }
}
