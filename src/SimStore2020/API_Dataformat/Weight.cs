/*
 * A weight, as a whole number together with its unit text.
 */
namespace SimStore.SimStore2020.API_Dataformat
{
    public class Weight
    {
        public long weight { get; set; }


        public string unit { get; set; }
    }
}
