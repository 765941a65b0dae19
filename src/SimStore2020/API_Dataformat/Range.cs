/*
 * Holds a minimum and maximum as whole numbers, used for simulation and debriefing times.
 */
namespace SimStore.SimStore2020.API_Dataformat
{
   

     public class Range
    {
        public long min { get; set; }


        public long max { get; set; }

    }
}
