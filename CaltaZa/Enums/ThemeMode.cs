namespace CaltaZa.Enums
{
    /// <summary>
    /// The colour scheme the user chose, stored under "user_theme_mode".
    /// </summary>
    public enum ThemeMode
    {
        Light,
        Dark,
        System
    }
}
