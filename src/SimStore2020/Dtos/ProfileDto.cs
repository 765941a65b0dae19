/*
 * Holds a user's first name, last name and email address.
 */
using Newtonsoft.Json;

namespace SimStore.SimStore2020.Dtos
{
    internal class ProfileDto
    {
        public string firstName { get; set; }

        public string lastName { get; set; }

        public string email { get; set; }
    }
}
