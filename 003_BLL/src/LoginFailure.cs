namespace BLL
{
    /// <summary>
    /// Anmeldefehler
    /// </summary>
    public enum LoginFailure
    {
        /// <summary>
        /// Ungültiger Nutzername
        /// </summary>
        InvalidUserName,
        /// <summary>
        /// Ungültiges Passwort
        /// </summary>
        InvalidPassword
    }
}
