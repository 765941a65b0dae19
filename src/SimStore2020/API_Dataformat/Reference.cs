namespace SimStore.SimStore2020.API_Dataformat
{
    /*
     * <field name="_type" title="_type" tooltip="Value must be &quot;simulationMode&quot;.">
     * A reference object is used inside CMS to refer to existing schema defined objects.
     * </field>
     */
    public class Reference
    {
        /// <summary>
        /// Used by simulationMode and coDeveloperOne. FindFileURLs queues no download for Reference
        /// values.
        /// </summary>
        public string _type { get; set; }  /*
          * <field name="_ref" title="_ref" tooltip="">A global ID which refers to an existing schema object. The type of the _ref and the _type have to match, i.e. _type = "simulationMode" has to have a _ref which refers to an ID of a simulationMode in the system. </field>
        */

        public string _ref { get; set; }
    }

}
