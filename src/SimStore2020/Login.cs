using System.IdentityModel.Tokens.Jwt;

namespace SimStore.SimStore2020
{
    /// <summary>
    /// Reads the claims of the id token that the sign-in returned. The token is not validated
    /// here; the content service checks it on every call.
    /// </summary>
    public class Login
    {
        private JwtSecurityToken _idToken;

        public void ParseIdToken(string jwt)
        {
            _idToken = new JwtSecurityTokenHandler().ReadJwtToken(jwt);
        }

        /// <summary>
        /// The user id (the token's subject), or null before a token was parsed.
        /// </summary>
        public string GetUserIdentifier()
        {
            return _idToken?.Subject;
        }
    }
}
