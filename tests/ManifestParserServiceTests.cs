/*
 * Checks that ManifestParserService turns a SCORM zip into a course title, id, launch file and
 * version, and that it rejects packages it cannot use. Each test builds its zips through a
 * TestZip, whose temp folder is deleted in Dispose after every test. It then checks the parsed
 * result, including IsValid and ErrorMessage.
 */
using SCORM_Multi_Language_Wrapper.Services;
using Xunit;

namespace SCORM_Multi_Language_Wrapper.Tests
{
    public class ManifestParserServiceTests : IDisposable
    {
        private readonly TestZip _zips = new TestZip();
        private readonly ManifestParserService _parser = new ManifestParserService();

        /// <summary>
        /// The default organization is ORG_B, not the first one, and its title is padded with
        /// spaces. A pass shows that the parser follows the default attribute and trims the title.
        /// The launch file must come from the sco resource, not from the asset listed before it.
        /// </summary>
        private const string Manifest12 = @"<?xml version=""1.0""?>
<manifest identifier=""SAFETY_12"" xmlns=""http://www.imsproject.org/xsd/imscp_rootv1p1p2""
          xmlns:adlcp=""http://www.adlnet.org/xsd/adlcp_rootv1p2"">
  <metadata><schema>ADL SCORM</schema><schemaversion>1.2</schemaversion></metadata>
  <organizations default=""ORG_B"">
    <organization identifier=""ORG_A""><title>Other organization</title></organization>
    <organization identifier=""ORG_B""><title> Safety Basics </title></organization>
  </organizations>
  <resources>
    <resource identifier=""R1"" type=""webcontent"" adlcp:scormtype=""asset"" href=""readme.html"" />
    <resource identifier=""R2"" type=""webcontent"" adlcp:scormtype=""sco"" href=""course/start.html"" />
  </resources>
</manifest>";

        public void Dispose() => _zips.Dispose();

        [Fact]
        public void ParsePackage_Scorm12_ReadsDefaultOrganizationTitleIdLaunchFileAndVersion()
        {
            var zip = _zips.Make("c12.zip", ("imsmanifest.xml", Manifest12), ("course/start.html", "<html></html>"));

            var info = _parser.ParsePackage(zip);

            Assert.True(info.IsValid, info.ErrorMessage);
            Assert.Equal("Safety Basics", info.CourseTitle);
            Assert.Equal("SAFETY_12", info.CourseId);
            Assert.Equal("course/start.html", info.LaunchFile);
            Assert.Equal("1.2", info.ScormVersion);
        }

        [Fact]
        public void ParsePackage_Scorm2004_TakesLaunchFileFromScoFilesAndVersion2004()
        {
            // This manifest uses the 2004 namespaces, a capital T in scormType and no href on the
            // resource. So the launch file has to come from the file elements, where the first
            // entry is a video.
            var manifest = @"<manifest identifier=""SAFETY_2004"" xmlns=""http://www.imsglobal.org/xsd/imscp_v1p1""
          xmlns:adlcp=""http://www.adlnet.org/xsd/adlcp_v1p3"">
  <metadata><schema>ADL SCORM</schema><schemaversion>2004 3rd Edition</schemaversion></metadata>
  <organizations default=""ORG1""><organization identifier=""ORG1""><title>Safety 2004</title></organization></organizations>
  <resources>
    <resource identifier=""R1"" type=""webcontent"" adlcp:scormType=""sco"">
      <file href=""media/intro.mp4"" />
      <file href=""story.html"" />
    </resource>
  </resources>
</manifest>";
            // The manifest sits under pkg/, yet the expected launch file is story.html, relative
            // to the manifest's folder. The expected version is cut from 2004 3rd Edition to 2004.
            var zip = _zips.Make("c2004.zip", ("pkg/imsmanifest.xml", manifest), ("pkg/story.html", "<html></html>"));

            var info = _parser.ParsePackage(zip);

            Assert.True(info.IsValid, info.ErrorMessage);
            Assert.Equal("Safety 2004", info.CourseTitle);
            Assert.Equal("SAFETY_2004", info.CourseId);
            Assert.Equal("story.html", info.LaunchFile);
            Assert.Equal("2004", info.ScormVersion);
        }

        [Fact]
        public void ParsePackage_RejectsMissingFileMissingManifestAndMissingLaunchFile()
        {
            var missing = _parser.ParsePackage(Path.Combine(_zips.Folder, "nothing.zip"));
            Assert.False(missing.IsValid);
            Assert.Equal("Package file does not exist.", missing.ErrorMessage);

            var noManifest = _parser.ParsePackage(_zips.Make("plain.zip", ("index.html", "<html></html>")));
            Assert.False(noManifest.IsValid);
            Assert.StartsWith("No imsmanifest.xml found", noManifest.ErrorMessage);

            // The manifest is valid here, but course/start.html is not in the zip, so only the
            // launch-file check can fail.
            var noLaunch = _parser.ParsePackage(_zips.Make("nolaunch.zip", ("imsmanifest.xml", Manifest12)));
            Assert.False(noLaunch.IsValid);
            Assert.Equal("Launch file 'course/start.html' not found in package.", noLaunch.ErrorMessage);
        }
    }
}
