namespace Alnenix.Licensing
{
    using System;

    /// <summary>
    /// Class that allows to generate licenses located by id as tokens.
    /// </summary>
    public static class TokenManager
    {
        /// <summary>
        /// Generates the token.
        /// </summary>
        /// <param name="tokenId">The token id.</param>
        /// <returns>A string representing an encripted token</returns>
        public static string MakeToken(long tokenId)
        {
            // The token is the encrypted decimal text of the id; for example, 42 is encrypted as
            // "42". ParseToken reverses this.
            return Encryption.EncryptBase64(tokenId.ToString());
        }

        /// <summary>
        /// Parses the token given as an input.
        /// </summary>
        /// <param name="token">The token.</param>
        /// <returns>Id associated to the plaintext token</returns>
        public static long ParseToken(string token)
        {
            // This throws if decryption fails or the text is not a 64-bit integer; it does not
            // return false like ValidateToken.
            return Convert.ToInt64(Encryption.DecryptBase64(token));
        }
        /// <summary>
        /// Validates the token given as input.
        /// </summary>
        /// <param name="token">The token.</param>
        /// <returns><c>true</c> if the token is valid according to current algorithm, <c>false</c> otherwise</returns>
        public static bool ValidateToken(string token)
        {
            long ticks = 0;
            string payload = string.Empty;
            bool valid = false;
            try
            {
                payload = Encryption.DecryptBase64(token);
                // Any exception from decryption counts as invalid. The parsed value itself is
                // discarded.
                valid = (long.TryParse(payload, out ticks));
            }
            catch
            {
            }
            return valid;
        }
    }
}
