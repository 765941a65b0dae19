/*
 * Plain settable holder for two base URL strings, with no validation.
 */
namespace SimStore.SimStore2020
{
    public class APIConfig
    {
        public string imageBaseUrl { get; set; }
        public string fileBaseUrl { get; set; }
    }
}
