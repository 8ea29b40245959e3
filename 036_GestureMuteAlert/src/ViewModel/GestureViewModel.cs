/*
 * View model state for the gesture UI: mute, high-contrast, light high-contrast theme and
 * dark-mode flags, plus localized strings. It follows Helper's static language, contrast and theme
 * events through local handlers that hold the instance only weakly, so the view model can still be
 * collected. A handler that finds its target gone detaches itself on the next event it receives.
 */
using GestureMuteAlert.Utils;

using Evritra.VantageService.Utilities;

using System;
using System.Globalization;
using System.Windows;

namespace GestureMuteAlert.ViewModel
{
    public class GestureViewModel : PropertyChangedBase
    {
        public LocalizedStrings Loc { get; } = new LocalizedStrings(nameof(GestureViewModel));

        public GestureViewModel()
        {
            // Static events hold only a weak reference to this instance; stale handlers remove themselves.
            var weak = new WeakReference<GestureViewModel>(this);
            void OnLanguageChanged(string language)
            {
                if (weak.TryGetTarget(out var vm)) vm.LanguageChanged(language);
                else Helper.LanguageChanged -= OnLanguageChanged;
            }
            void OnHighContrastChanged(bool ishighContrast)
            {
                if (weak.TryGetTarget(out var vm)) vm.HighContrastChanged(ishighContrast);
                else Helper.HighContrastChanged -= OnHighContrastChanged;
            }
            void OnDarkLightModeChanged(bool isDarkMode)
            {
                if (weak.TryGetTarget(out var vm)) vm.DarkLightModeChanged(isDarkMode);
                else Helper.DarkLightModeChanged -= OnDarkLightModeChanged;
            }
            Helper.LanguageChanged += OnLanguageChanged;
            Helper.HighContrastChanged += OnHighContrastChanged;
            Helper.DarkLightModeChanged += OnDarkLightModeChanged;
            // Init reads the current high-contrast lightness once, since the events only report
            // later changes.
            Init();
        }

        ~GestureViewModel()
        {
            Helper.LanguageChanged -= LanguageChanged;
            Helper.HighContrastChanged -= HighContrastChanged;
            Helper.DarkLightModeChanged -= DarkLightModeChanged;
        }

        /// <summary>
        /// Starts muted. This setter raises a notification only on a real change, whereas the other
        /// setters in this class always notify.
        /// </summary>
        private bool _isMuted = true;
        public bool IsMuted
        {
            get => _isMuted;
            set
            {
                if (_isMuted != value)
                {
                    _isMuted = value;
                    NotifyPropertyChanged(nameof(IsMuted));
                }
            }
        }

        private bool _isHighContrast = SystemParameters.HighContrast;
        public bool IsHighContrast
        {
            get => _isHighContrast;
            set
            {
                _isHighContrast = value;
                NotifyPropertyChanged(nameof(IsHighContrast));
            }
        }

        private bool _isHighContrastLight;
        public bool IsHighContrastLight
        {
            get => _isHighContrastLight;
            set
            {
                _isHighContrastLight = value;
                NotifyPropertyChanged(nameof(IsHighContrastLight));
            }
        }

        private bool _isDarkMode = false;
        public bool IsDarkMode
        {
            get => _isDarkMode;
            set
            {
                _isDarkMode = value;
                NotifyPropertyChanged(nameof(IsDarkMode));
            }
        }

        public void SwitchLanguage(CultureInfo culture)
        {
            Loc.Refresh(culture);
        }

        private void Init()
        {
            bool isHighContrastLight = false;
            // GetHighContrastBorderColor reports through its ref argument whether the
            // high-contrast theme is light; false remains if it leaves the argument unchanged.
            Helper.GetHighContrastBorderColor(ref isHighContrastLight);
            IsHighContrastLight = isHighContrastLight;
        }

        private void LanguageChanged(string language)
        {
            // Logs the current UI culture name next to the requested one.
            LogUtil.Logger.Info("language changed: " + CultureInfo.CurrentUICulture.Name + ", " + language);
            // The language must be a valid culture name, since new CultureInfo throws otherwise.
            SwitchLanguage(new CultureInfo(language));
        }

        private void HighContrastChanged(bool ishighContrast)
        {
            // The theme's lightness is queried again because a contrast change can switch it.
            IsHighContrast = ishighContrast;
            bool isHighContrastLight = false;
            Helper.GetHighContrastBorderColor(ref isHighContrastLight);
            IsHighContrastLight = isHighContrastLight;
            LogUtil.Logger.Info($"gesture HighContrastChanged: IsHighContrast={IsHighContrast}, isHighContrastLight={IsHighContrastLight}");
        }

        private void DarkLightModeChanged(bool isDarkMode)
        {
            IsDarkMode = isDarkMode;
        }
    }
}
