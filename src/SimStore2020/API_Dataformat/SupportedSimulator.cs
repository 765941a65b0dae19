/*
 * Names a supported simulator with a link and an image URL; FindFileURLs downloads the image.
 */
namespace SimStore.SimStore2020.API_Dataformat
{
    public class SupportedSimulator
    {
        public string image { get; set; }
        public string link { get; set; }
        public LocaleString name { get; set; }
        
    }
}
