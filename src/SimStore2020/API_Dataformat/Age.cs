/*
 * Holds an age as a whole number together with its unit as text.
 */
namespace SimStore.SimStore2020.API_Dataformat
{
    public class Age
    {
        public long age { get; set; }


        public string unit { get; set; }

    }
}
