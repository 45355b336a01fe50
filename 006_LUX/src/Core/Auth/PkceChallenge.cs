using System;
using System.Security.Cryptography;
using System.Text;

namespace LUX.Core.Auth
{
    /// <summary>
    /// PKCE code verifier and its S256 code challenge (RFC 7636).
    /// </summary>
    public sealed class PkceChallenge
    {
        public string Verifier { get; }
        public string Challenge { get; }

        private PkceChallenge(string verifier, string challenge)
        {
            Verifier = verifier;
            Challenge = challenge;
        }

        public static PkceChallenge Generate()
        {
            // 32 random bytes give a 43-character verifier (RFC 7636 §4.1).
            var verifier = Base64Url(RandomNumberGenerator.GetBytes(32));
            // The challenge hashes the ASCII bytes of the encoded verifier string, not the raw
            // random bytes, because S256 is defined over the verifier text.
            var challenge = Base64Url(SHA256.HashData(Encoding.ASCII.GetBytes(verifier)));
            return new PkceChallenge(verifier, challenge);
        }

        private static string Base64Url(byte[] bytes)
        {
            // Unpadded base64url, for example 32 bytes encode to 44 characters ending in one '=',
            // which is trimmed to 43.
            return Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }
    }
}
