/*
 * Holds the styling options for a landing page as bindable values: each setter stores the new
 * value and raises PropertyChanged under that property's name, so bound controls refresh. Colors,
 * sizes and the font list are all kept as plain strings and are not parsed or checked here, so any
 * text assigned is stored as it stands.
 */
using System.ComponentModel;

namespace SCORM_Multi_Language_Wrapper.Models
{
    public class LandingPageSettings : INotifyPropertyChanged
    {
        /// <summary>
        /// Color defaults are hex strings such as "#FFFFFF", but the setters accept any string,
        /// including null.
        /// </summary>
        private string _backgroundColor = "#FFFFFF";
        private string _primaryColor = "#000000";
        private string _secondaryColor = "#666666";
        /// <summary>
        /// Font sizes are bare number text, "32" for the title and "16" for directions by default;
        /// no unit or range is enforced.
        /// </summary>
        private string _titleFontSize = "32";
        private string _directionsFontSize = "16";
        private string _buttonColor = "#000000";
        private string _buttonTextColor = "#FFFFFF";
        private string _buttonHoverColor = "#333333";
        /// <summary>
        /// A comma-separated list of font names kept together as one string.
        /// </summary>
        private string _fontFamily = "Segoe UI, Arial, sans-serif";
        /// <summary>
        /// Logo display is off and LogoPath is empty by default; the two are stored independently,
        /// so ShowLogo can be true while no path is set.
        /// </summary>
        private bool _showLogo = false;
        private string _logoPath = string.Empty;
        private string _customCss = string.Empty;

        public string BackgroundColor
        {
            get => _backgroundColor;
            // Every setter raises the event even when the new value equals the old one.
            set { _backgroundColor = value; OnPropertyChanged(nameof(BackgroundColor)); }
        }

        public string PrimaryColor
        {
            get => _primaryColor;
            set { _primaryColor = value; OnPropertyChanged(nameof(PrimaryColor)); }
        }

        public string SecondaryColor
        {
            get => _secondaryColor;
            set { _secondaryColor = value; OnPropertyChanged(nameof(SecondaryColor)); }
        }

        public string TitleFontSize
        {
            get => _titleFontSize;
            set { _titleFontSize = value; OnPropertyChanged(nameof(TitleFontSize)); }
        }

        public string DirectionsFontSize
        {
            get => _directionsFontSize;
            set { _directionsFontSize = value; OnPropertyChanged(nameof(DirectionsFontSize)); }
        }

        public string ButtonColor
        {
            get => _buttonColor;
            set { _buttonColor = value; OnPropertyChanged(nameof(ButtonColor)); }
        }

        public string ButtonTextColor
        {
            get => _buttonTextColor;
            set { _buttonTextColor = value; OnPropertyChanged(nameof(ButtonTextColor)); }
        }

        public string ButtonHoverColor
        {
            get => _buttonHoverColor;
            set { _buttonHoverColor = value; OnPropertyChanged(nameof(ButtonHoverColor)); }
        }

        public string FontFamily
        {
            get => _fontFamily;
            set { _fontFamily = value; OnPropertyChanged(nameof(FontFamily)); }
        }

        public bool ShowLogo
        {
            get => _showLogo;
            set { _showLogo = value; OnPropertyChanged(nameof(ShowLogo)); }
        }

        public string LogoPath
        {
            get => _logoPath;
            set { _logoPath = value; OnPropertyChanged(nameof(LogoPath)); }
        }

        public string CustomCss
        {
            get => _customCss;
            set { _customCss = value; OnPropertyChanged(nameof(CustomCss)); }
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Each setter passes its name explicitly, so CallerMemberName only supplies a name when
        /// this is called without an argument; the null-conditional skips raising when no handler
        /// is attached.
        /// </summary>
        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
