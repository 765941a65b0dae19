/*
 * Holds the education level filter flag for undergraduate learners.
 */
namespace SimStore.SimStore2020.API_Dataformat
{
    public class EducationLevelFilter
    {
        public bool undergraduate { get; set; }
    }
}
