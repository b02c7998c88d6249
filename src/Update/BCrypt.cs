/*
 * Checks a plain text against a stored bcrypt hash using BCrypt.Net's Verify.
 */
namespace NorsaRiaUpdate.Utils
{
    public static class BCrypt
    {
        public static bool CheckPassword(string plaintext, string hashed)
        {
            return global::BCrypt.Net.BCrypt.Verify(plaintext, hashed);
        }
    }
}
