/*
 * Bound state for the camera-disabled notice: localized title, content and button texts, plus
 * theme flags and an icon color derived from them. Every Loc change re-raises all text properties
 * and IconColor so bindings refresh. Helper's static language, contrast and theme events update
 * the flags and re-raise IconColor, and a language change also raises BindingPropertyChanged with
 * the language name. Each flag setter here notifies only on a real change.
 */
using GestureMuteAlert.Utils;

using Evritra.VantageService.Utilities;

using System.ComponentModel;
using System.Globalization;
using System.Windows;

namespace GestureMuteAlert.ViewModel
{
    public class PermissiomViewModel: PropertyChangedBase
    {
        public LocalizedStrings Loc { get; } = new LocalizedStrings("PermissiomViewModel");

        public PermissiomViewModel()
        {
            // The handler ignores which Loc property changed and re-raises all nine dependent
            // names.
            Loc.PropertyChanged += (s, e) =>
            {
                NotifyPropertyChanged(nameof(DisplayTitle));
                NotifyPropertyChanged(nameof(DisplayContent));
                NotifyPropertyChanged(nameof(DisplayContentBold));
                NotifyPropertyChanged(nameof(BtnDismiss));
                NotifyPropertyChanged(nameof(BtnLearnMore));
                NotifyPropertyChanged(nameof(BtnPrivacy));
                // IconColor doesn't read Loc, but it is refreshed here as well.
                NotifyPropertyChanged(nameof(IconColor));
                NotifyPropertyChanged(nameof(Picture_AutomationName));
                NotifyPropertyChanged(nameof(AlertDescription));
            };

            Helper.LanguageChanged += LanguageChanged;
            Helper.HighContrastChanged += HighContrastChanged;
            Helper.DarkLightModeChanged += DarkLightModeChanged;

            Init();
        }

        ~PermissiomViewModel()
        {
            Helper.LanguageChanged -= LanguageChanged;
            Helper.HighContrastChanged -= HighContrastChanged;
            Helper.DarkLightModeChanged -= DarkLightModeChanged;
        }

        /// <summary>
        /// Separate from PropertyChanged. LanguageChanged raises it with the language string as the
        /// property name.
        /// </summary>
        public event PropertyChangedEventHandler BindingPropertyChanged;

        private bool _isHighContrast = SystemParameters.HighContrast;
        public bool IsHighContrast
        {
            get => _isHighContrast;
            set
            {
                if (_isHighContrast != value)
                {
                    _isHighContrast = value;
                    NotifyPropertyChanged(nameof(IsHighContrast));
                }
            }
        }

        private bool _isHighContrastLight;
        public bool IsHighContrastLight
        {
            get => _isHighContrastLight;
            set
            {
                if (_isHighContrastLight != value)
                {
                    _isHighContrastLight = value;
                    NotifyPropertyChanged(nameof(IsHighContrastLight));
                }
            }
        }

        private bool _isDarkMode = false;
        public bool IsDarkMode
        {
            get => _isDarkMode;
            set
            {
                if (_isDarkMode != value)
                {
                    _isDarkMode = value;
                    NotifyPropertyChanged(nameof(IsDarkMode));
                }
            }
        }

        /// <summary>
        /// Each text property falls back to an empty string when the lookup yields null, so
        /// bindings never receive null.
        /// </summary>
        public string DisplayTitle
        {
            get => this.Loc["Camera_Disabled_Title"] ?? "";
        }

        public string DisplayContent
        {
            get => this.Loc["Camera_Disabled_Content"] ?? "";
        }

        public string DisplayContentBold
        {
            get => this.Loc["Camera_Disabled_Content_Bold"] ?? "";
        }

        /// <summary>
        /// These keys come from the property names via nameof, so renaming the property changes the
        /// key that is looked up.
        /// </summary>
        public string BtnDismiss
        {
            get => this.Loc[nameof(BtnDismiss)] ?? "";
        }

        public string BtnLearnMore
        {
            get => this.Loc[nameof(BtnLearnMore)] ?? "";
        }

        public string BtnPrivacy
        {
            get => this.Loc[nameof(BtnPrivacy)] ?? "";
        }

        public string Picture_AutomationName
        {
            get => this.Loc[nameof(Picture_AutomationName)] ?? "";
        }

        public string AlertDescription
        {
            get => this.Loc["Camera_Disabled_Tip"] ?? "";
        }

        /// <summary>
        /// The defaults are 8 and 16, with the blur twice the depth; nothing in this class changes
        /// them.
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

        /// <summary>
        /// Picks one of four colors. In high contrast, the light flag chooses between two;
        /// otherwise dark mode does. For example, high contrast off and dark mode on gives #93c5fd.
        /// </summary>
        public string IconColor
        {
            get
            {
                // Reads the field directly, which holds the same value that IsHighContrast
                // returns.
                if (_isHighContrast)
                {
                    if (IsHighContrastLight)
                        return "#2D2827";
                    else
                        return "#ffffff";
                }
                else
                {
                    if (IsDarkMode)
                        return "#93c5fd";
                    else
                        return "#1D4ED8";
                }
            }
        }

        public void SwitchLanguage(CultureInfo culture)
        {
            Loc.Refresh(culture);
        }

        private void LanguageChanged(string language)
        {
            LogUtil.Logger.Info("language changed to " + language);
            SwitchLanguage(new CultureInfo(language));
            // Raised after Loc.Refresh, so listeners see the new strings.
            BindingPropertyChanged?.Invoke(this, new PropertyChangedEventArgs(language));
        }

        private void HighContrastChanged(bool contrast)
        {
            // IconColor depends on these flags, but their setters don't raise it, so it is raised
            // explicitly below. When the values are equal the setters stay silent, yet IconColor
            // is still re-raised.
            IsHighContrast = contrast;
            bool isHighContrastLight = false;
            // The helper reports through the ref argument whether the high-contrast theme is
            // light.
            Helper.GetHighContrastBorderColor(ref isHighContrastLight);
            IsHighContrastLight = isHighContrastLight;
            NotifyPropertyChanged("IconColor");
            LogUtil.Logger.Info($"permission HighContrastChanged: IsHighContrast={IsHighContrast}, isHighContrastLight={IsHighContrastLight}");
        }

        private void DarkLightModeChanged(bool mode)
        {
            // The setter skips notification when the value is unchanged, but IconColor is
            // re-raised in any case.
            IsDarkMode = mode;
            NotifyPropertyChanged(nameof(IconColor));
        }

        /// <summary>
        /// Reads the theme lightness once; IsHighContrast itself is initialised from
        /// SystemParameters when the field is created.
        /// </summary>
        private void Init()
        {
            bool isHighContrastLight = false;
            Helper.GetHighContrastBorderColor(ref isHighContrastLight);
            IsHighContrastLight = isHighContrastLight;
        }
    }
}
