/*
 * An image, given by its url and by a referenced asset.
 */
namespace SimStore.SimStore2020.API_Dataformat
{
    public class ReferencedImage
    {
        public string url { get; set; }


        public ReferencedAsset asset { get; set; }
    }
}
