/*
 * Holds a height as a whole number together with its unit as text.
 */
namespace SimStore.SimStore2020.API_Dataformat
{
    public class Height
    {
        public long height { get; set; }


        public string unit { get; set; }

    }
}
