/*
 * Plain result holder for parsing a SCORM zip: a validity flag, the detected launch file, title,
 * id and version, or an error message when parsing fails.
 */
using System.IO.Compression;

namespace SCORM_Multi_Language_Wrapper.Services
{
    public class ScormPackageInfo
    {
        public bool IsValid { get; set; }
        public string LaunchFile { get; set; } = string.Empty;
        public string CourseTitle { get; set; } = string.Empty;
        public string CourseId { get; set; } = string.Empty;
        public string ScormVersion { get; set; } = "1.2"; // "1.2" or "2004"
        public string ErrorMessage { get; set; } = string.Empty;
    }
}
