namespace DalreTec.Main
{
    /// <summary>
    /// Passwörter in users.password und users.temp_password: bcrypt-Hashes ($2a$/$2b$, Kosten 10).
    /// </summary>
    public static class PasswordCheck
    {
        /// <summary>Hash zum Speichern.</summary>
        public static string Hash(string plain) => BCrypt.Net.BCrypt.HashPassword(plain, 10);

        /// <summary>Passt das eingegebene Passwort zum gespeicherten Hash? Kein gültiger Hash → false.</summary>
        public static bool Verify(string plain, string stored)
        {
            // An empty or null stored value never matches, and bcrypt is not called for it.
            if (string.IsNullOrEmpty(stored))
                return false;
            try
            {
                return BCrypt.Net.BCrypt.Verify(plain, stored);
            }
            catch (BCrypt.Net.SaltParseException)
            {
                return false;
            }
        }
    }
}
