/*
 * Holds app-wide UI state: a loading flag that raises OnLoadingChanged only when its value really
 * changes, a dark-mode flag, and the current language, whose setter also switches the default
 * cultures.
 */
using System.Globalization;

namespace CaltaZa.Services
{
    public class AppState
    {
        private bool _isLoading = false;
        private bool _isDarkMode = false;

        // Event to notify Progress Bar
        public event Action? OnLoadingChanged;

        /// <summary>
        /// Assigning the value it already has returns early, so listeners such as a progress bar
        /// are not triggered repeatedly.
        /// </summary>
        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                if (_isLoading == value) return;
                _isLoading = value;
                NotifyLoadingChanged();
            }
        }

        public bool IsDarkMode
        {
            get => _isDarkMode;
            set
            {                
                if (_isDarkMode == value) return;
                _isDarkMode = value;
            }
        }

        private string _currentLanguage = System.Globalization.CultureInfo.CurrentUICulture.Name;
        public string CurrentLanguage
        {
            get => _currentLanguage;
            set
            {
                // A name that CultureInfo does not recognise throws here; a valid name such as
                // "zh-CN" sets both the default culture and the default UI culture.
                if (_currentLanguage != value)
                {
                    _currentLanguage = value;
                    var ci = new CultureInfo(value);
                    CultureInfo.DefaultThreadCurrentCulture = ci;
                    CultureInfo.DefaultThreadCurrentUICulture = ci;
                }
            }
        }

        private void NotifyLoadingChanged()
        {
            OnLoadingChanged?.Invoke();
        }
    }
}
