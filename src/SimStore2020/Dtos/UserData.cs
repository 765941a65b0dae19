/*
 * Carry user identity fields, and an account record with its profile. IsAllValueGiven checks that
 * the identity fields are complete.
 */
using System;

namespace SimStore.SimStore2020.Dtos
{

    public class UserDataDto
    {
        /// <summary>
        /// Built on each read. A null part counts as empty, so a missing given name yields a
        /// leading space.
        /// </summary>
        public String name => given_name + " " + family_name;


        public string sub { get; set; }

        public string family_name { get; set; }

        public string given_name { get; set; }

        public string email { get; set; }
        

        /// <summary>
        /// True only when sub, both name parts, email and expirationToken are non-null; empty
        /// strings still pass.
        /// </summary>
        public bool IsAllValueGiven()
        {
            return
                sub != null &&
                family_name != null &&
                given_name != null &&
                email != null &&
                expirationToken != null;
        }
        public string expirationToken { get; set; }


    }

    /// <summary>
    /// Pairs an account UID with the profile holding name and email.
    /// </summary>
    internal class AccountDto
    {
        public string UID { get; set; }

        public ProfileDto profile { get; set; }
    }
}
