/*
 * Pairs a logo image URL with a display name. FindFileURLs downloads the logo of coDevOne.
 */
namespace SimStore.SimStore2020.API_Dataformat
{
    public class Logo
    {
        public string logo { get; set; }
        public string name { get; set; }
    }
}
