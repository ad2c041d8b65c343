using CaltaZa.Services;

namespace IxdeTo.Services;

/// <summary>
/// The device's preferences for the shared components.
/// </summary>
public class MauiPreferenceService : IPreferenceService
{
}
