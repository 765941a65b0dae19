/*
 * Holds a temperature as a decimal number together with its unit as text.
 */
namespace SimStore.SimStore2020.API_Dataformat
{
    public class Temperature
    {
        public double temperature { get; set; }


        public string unit { get; set; }
    }
}
