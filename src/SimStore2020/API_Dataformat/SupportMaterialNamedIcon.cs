namespace SimStore.SimStore2020.API_Dataformat
{

    /// <summary>
    /// For any list of this type, each non-empty iconURL is queued for download.
    /// </summary>
    public class SupportMaterialNamedIcon
    {
        /*
         * <field name="icon" title="icon" tooltip="For AdditionalSimulationEquipment use &quot;additionalSimulationEquipment&quot; and for simulationDevices use &quot;simulatorTypes&quot;.">Available icons</field>
                */
        public string iconURL { get; set; }
        public string link { get; set; }
        public LocaleString name { get; set; }
    }
}
