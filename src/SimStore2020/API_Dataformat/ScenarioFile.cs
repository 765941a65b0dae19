namespace SimStore.SimStore2020.API_Dataformat
{
    public class ScenarioFile
    {
        public string title { get; set; }


        public long filesize { get; set; }


        public string checksum { get; set; }


        /// <summary>
        /// Where the file is downloaded from, relative to the content service's base address.
        /// </summary>
        public string url { get; set; }
    }
}
