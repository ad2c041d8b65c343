namespace CaltaZa.Services
{
    /// <summary>
    /// The user's preferences on the device; the app that hosts the components provides it.
    /// </summary>
    public interface IPreferenceService
    {
    }
}
