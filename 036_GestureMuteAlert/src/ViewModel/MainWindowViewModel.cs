/*
 * Bound state for the alert window: the checkbox answer, theme flags, shadow sizes and the
 * Narrator text. MainWindow sets IsChecked to false on each popup, reads it when building a
 * result, and changes the shadow depth and blur on activation. Theme and language follow Helper's
 * static events, and a change in Loc re-raises NarratorLines so bound readers pick up the new
 * language.
 */
using GestureMuteAlert.Utils;

using Evritra.VantageService.Utilities;

using System.Globalization;
using System.Windows;

namespace GestureMuteAlert.ViewModel
{
    public class MainWindowViewModel : PropertyChangedBase
    {
        public LocalizedStrings Loc { get; } = new LocalizedStrings(nameof(MainWindowViewModel));

        public MainWindowViewModel()
        {
            // Any Loc change, whatever its property name, invalidates NarratorLines.
            Loc.PropertyChanged += (s, e) =>
            {
                NotifyPropertyChanged(nameof(NarratorLines));
            };
            Helper.DarkLightModeChanged += DarkLightModeChanged_Handler;
            Helper.HighContrastChanged += HighContrastChanged_Handler;
            Helper.LanguageChanged += LanguageChanged_Handler;
            // Init reads the current high-contrast lightness once at construction.
            Init();
        }

        ~MainWindowViewModel()
        {
            Helper.DarkLightModeChanged -= DarkLightModeChanged_Handler;
            Helper.HighContrastChanged -= HighContrastChanged_Handler;
            Helper.LanguageChanged -= LanguageChanged_Handler;
        }

        public string NarratorLines
        {
            // Joins two localized lines with a newline, rebuilt on every read.
            get => Loc["Mic_Mute_Reminder"] + "\n" + Loc["Mic_UnMute_Proposal"];
        }

        private bool _isChecked = false;
        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                // Notifies only on a real change; the other setters in this class always notify.
                if (_isChecked != value)
                {
                    _isChecked = value;
                    NotifyPropertyChanged(nameof(IsChecked));
                }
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

        /// <summary>
        /// The defaults 8 and 16 match the active-window values set by MainWindow's
        /// Window_Activated, where the blur is always twice the depth.
        /// </summary>
        private int _effectShadowDepth = 8;
        public int EffectShadowDepth
        {
            get => _effectShadowDepth;
            set
            {
                _effectShadowDepth = value;
                NotifyPropertyChanged(nameof(EffectShadowDepth));
            }
        }

        private int _effectBlurRadius = 16;
        public int EffectBlurRadius
        {
            get => _effectBlurRadius;
            set
            {
                _effectBlurRadius = value;
                NotifyPropertyChanged(nameof(EffectBlurRadius));
            }
        }

        private float _elementOpacity = 1f;

        public float ElementOpacity
        {
            get => _elementOpacity;
            set
            {
                _elementOpacity = value;
                NotifyPropertyChanged(nameof(ElementOpacity));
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
        

        public void SwitchLanguage(CultureInfo culture)
        {
            Loc.Refresh(culture);
        }

        private void Init()
        {
            bool isHighContrastLight = false;
            // The helper reports through the ref argument whether the high-contrast theme is
            // light; false remains if it doesn't set it.
            Helper.GetHighContrastBorderColor(ref isHighContrastLight);
            IsHighContrastLight = isHighContrastLight;
        }


        /// <summary>
        /// The null default would reach new CultureInfo, which throws ArgumentNullException, so
        /// callers must pass a culture name.
        /// </summary>
        private void LanguageChanged_Handler(string language = null)
        {
            LogUtil.Logger.Info("language changed to " + language);
            SwitchLanguage(new CultureInfo(language));
        }

        private void HighContrastChanged_Handler(bool ishighContrast)
        {
            IsHighContrast = ishighContrast;
            bool isHighContrastLight = false;
            // Re-reads whether the high-contrast theme is light after each contrast change.
            Helper.GetHighContrastBorderColor(ref isHighContrastLight);
            IsHighContrastLight = isHighContrastLight;
            LogUtil.Logger.Info($"alert HighContrastChanged: IsHighContrast={IsHighContrast}, isHighContrastLight={IsHighContrastLight}");
        }

        /// <summary>
        /// Updates the flag only. MainWindow compares it with the popup's dark-mode byte to decide
        /// whether to notify Helper.
        /// </summary>
        private void DarkLightModeChanged_Handler(bool isDarkMode)
        {
            IsDarkMode = isDarkMode;
        }
    }
}
