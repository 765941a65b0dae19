/*
 * Has no members, so JSON read into it keeps no values.
 */
namespace SimStore.SimStore2020.API_Dataformat
{
    public class TrainingDisciplines
    {
    }
}
