/*
 * Collects the settings for a wrapped course: identity, launch folder and file, SCORM version,
 * landing page text and styling, the language packages, and runtime behavior flags. Languages is
 * an ObservableCollection, so adding or removing entries notifies bound lists even though the
 * property itself raises nothing.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace SCORM_Multi_Language_Wrapper.Models
{
    /// <summary>
    /// Only CourseId, CourseTitle, ScoRootFolder, ScoLaunchFile and ScormVersion raise change
    /// notifications. Assigning any auto-property in code will not refresh controls bound to it.
    /// </summary>
    public class ScormConfiguration : INotifyPropertyChanged
    {
        private string _courseId = "MANIFEST_001";
        private string _courseTitle = "Multi-Language Training Course";
        /// <summary>
        /// The version is a free string, "1.2" by default, with no check against a set of allowed
        /// values.
        /// </summary>
        private string _scormVersion = "1.2";
        private string _scoRootFolder = "My_Training_Module";
        private string _scoLaunchFile = "index_lms_html5.html";

        public string CourseId
        {
            get => _courseId;
            set { _courseId = value; OnPropertyChanged(nameof(CourseId)); }
        }

        public string CourseTitle
        {
            get => _courseTitle;
            set { _courseTitle = value; OnPropertyChanged(nameof(CourseTitle)); }
        }

        public string ScoRootFolder
        {
            get => _scoRootFolder;
            set { _scoRootFolder = value; OnPropertyChanged(nameof(ScoRootFolder)); }
        }

        /// <summary>
        /// Starts empty; each LanguageSco added raises its own PropertyChanged, separate from this
        /// class's event.
        /// </summary>
        public ObservableCollection<LanguageSco> Languages { get; set; } = new ObservableCollection<LanguageSco>();

        public LandingPageSettings LandingPageSettings { get; set; } = new LandingPageSettings();

        public string Directions { get; set; } = "Please select the language in which you would like to view the course.";

        /// <summary>
        /// Keeps a literal %s placeholder; no substitution happens in this class.
        /// </summary>
        public string SelectedText { get; set; } = "%s language has been selected.";

        public string LaunchCourseText { get; set; } = "Launch Course";

        public string ScoLaunchFile
        {
            get => _scoLaunchFile;
            set { _scoLaunchFile = value; OnPropertyChanged(nameof(ScoLaunchFile)); }
        }

        public string DefaultLanguage { get; set; } = "English";

        public bool AutoInitialize { get; set; } = true;

        public bool AutoTerminate { get; set; } = true;

        public string PersistenceType { get; set; } = "suspend_data";

        /// <summary>
        /// The default delimiter is two tilde characters, held as a string so it can be longer than
        /// one character.
        /// </summary>
        public string SuspendDataDelimiter { get; set; } = "~~";

        public bool EnableConsole { get; set; } = true;

        /// <summary>
        /// Has no initializer, so it defaults to false, unlike the other bool auto-properties here,
        /// which start true.
        /// </summary>
        public bool EnableErrorPage { get; set; }

        public string ScormVersion
        {
            get => _scormVersion;
            set { _scormVersion = value; OnPropertyChanged(nameof(ScormVersion)); }
        }

        public bool UseSequencing { get; set; } = true;

        public bool CompletionSetByContent { get; set; } = true;

        public bool ObjectiveSetByContent { get; set; } = true;

        public event PropertyChangedEventHandler? PropertyChanged;

        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
