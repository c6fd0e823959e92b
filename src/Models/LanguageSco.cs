/*
 * Describes one language entry: its package zip path, details detected from that package, and
 * validation and selection flags, all bindable through PropertyChanged. Every string starts empty
 * rather than null, so HasPackage is false until a zip path is assigned.
 */
using System.ComponentModel;

namespace SCORM_Multi_Language_Wrapper.Models
{
    public class LanguageSco : INotifyPropertyChanged
    {
        private string _language = string.Empty;
        private string _label = string.Empty;
        private string _zipFilePath = string.Empty;
        /// <summary>
        /// This class never fills the detected values; they stay empty strings until set from
        /// outside.
        /// </summary>
        private string _detectedLaunchFile = string.Empty;
        private string _detectedCourseTitle = string.Empty;
        private string _detectedCourseId = string.Empty;
        /// <summary>
        /// ValidationStatus and IsValid are separate values; setting one does not change or notify
        /// the other.
        /// </summary>
        private string _validationStatus = string.Empty;
        private bool _isValid;
        private bool _isSelected;

        public string Language
        {
            get => _language;
            set { _language = value; OnPropertyChanged(nameof(Language)); }
        }

        public string Label
        {
            get => _label;
            set { _label = value; OnPropertyChanged(nameof(Label)); }
        }

        public string ZipFilePath
        {
            get => _zipFilePath;
            // HasPackage has no backing field, so this setter also announces it; without the
            // second notification a control bound to HasPackage would keep its old value after the
            // path changes.
            set { _zipFilePath = value; OnPropertyChanged(nameof(ZipFilePath)); OnPropertyChanged(nameof(HasPackage)); }
        }

        public string DetectedLaunchFile
        {
            get => _detectedLaunchFile;
            set { _detectedLaunchFile = value; OnPropertyChanged(nameof(DetectedLaunchFile)); }
        }

        public string DetectedCourseTitle
        {
            get => _detectedCourseTitle;
            set { _detectedCourseTitle = value; OnPropertyChanged(nameof(DetectedCourseTitle)); }
        }

        public string DetectedCourseId
        {
            get => _detectedCourseId;
            set { _detectedCourseId = value; OnPropertyChanged(nameof(DetectedCourseId)); }
        }

        public string ValidationStatus
        {
            get => _validationStatus;
            set { _validationStatus = value; OnPropertyChanged(nameof(ValidationStatus)); }
        }

        public bool IsValid
        {
            get => _isValid;
            set { _isValid = value; OnPropertyChanged(nameof(IsValid)); }
        }

        public bool IsSelected
        {
            get => _isSelected;
            set { _isSelected = value; OnPropertyChanged(nameof(IsSelected)); }
        }

        /// <summary>
        /// Uses IsNullOrEmpty, so a path made only of spaces still counts as a package.
        /// </summary>
        public bool HasPackage => !string.IsNullOrEmpty(ZipFilePath);

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Raises the event with the given name; the null-conditional skips the call when no
        /// handler is subscribed.
        /// </summary>
        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
