/*
 * Runs PackageService end to end. Each test builds a language configuration from zips made on
 * disk, generates the wrapper package, then opens the output zip and checks its manifest, landing
 * page files and copied SCO content. TwoLanguageConfig is the shared setup, and its third row has
 * no package and must not reach the output. One test checks the single-page preview HTML, and the
 * last checks that a bad source zip stops generation without leaving an output file.
 */
using System.IO.Compression;
using System.Xml.Linq;
using SCORM_Multi_Language_Wrapper.Models;
using SCORM_Multi_Language_Wrapper.Services;
using Xunit;

namespace SCORM_Multi_Language_Wrapper.Tests
{
    public class PackageServiceTests : IDisposable
    {
        private readonly TestZip _zips = new TestZip();
        private readonly PackageService _service = new PackageService();

        public void Dispose() => _zips.Dispose();

        /// <summary>
        /// Builds a row already marked valid with a known launch file, so these tests need no
        /// manifest parsing.
        /// </summary>
        private static LanguageSco Row(string language, string label, string zipPath, string launchFile) =>
            new LanguageSco { Language = language, Label = label, ZipFilePath = zipPath, DetectedLaunchFile = launchFile, IsValid = true };

        private ScormConfiguration TwoLanguageConfig(string scormVersion)
        {
            var config = new ScormConfiguration { CourseTitle = "Safety", CourseId = "SAFETY", ScormVersion = scormVersion, ScoRootFolder = "Safety" };
            // The English zip wraps everything in safety_en/, while the French zip is flat and
            // brings its own imsmanifest.xml. The expected SCO folders are scos/Safety_en and
            // scos/Safety_fr, named from ScoRootFolder, with the top folder of the English zip
            // stripped.
            config.Languages.Add(Row("en", "English", _zips.Make("en.zip", ("safety_en/index.html", "EN"), ("safety_en/js/app.js", "//")), "index.html"));
            config.Languages.Add(Row("fr", "Français", _zips.Make("fr.zip", ("story.html", "FR"), ("imsmanifest.xml", "<manifest/>")), "story.html"));
            // A row without a package is left out of the export.
            config.Languages.Add(new LanguageSco { Language = "de", Label = "Deutsch" });
            return config;
        }

        [Fact]
        public async Task GeneratePackageAsync_TwoLanguages_WritesManifestAndScosWithTopFolderStripped()
        {
            var output = Path.Combine(_zips.Folder, "out.zip");

            await _service.GeneratePackageAsync(TwoLanguageConfig("2004"), output);

            using var archive = ZipFile.OpenRead(output);
            var manifest = TestZip.Read(archive, "imsmanifest.xml");
            // The version value 2004 is expected in the manifest as 2004 4th Edition.
            Assert.Contains("<schemaversion>2004 4th Edition</schemaversion>", manifest);
            Assert.Contains("href=\"scos/Safety_en/index.html\"", manifest);
            Assert.Contains("href=\"scos/Safety_fr/story.html\"", manifest);
            // No RES_de text may appear, since the German row has no package.
            Assert.DoesNotContain("RES_de", manifest);
            Assert.Equal("EN", TestZip.Read(archive, "scos/Safety_en/index.html"));
            Assert.NotNull(archive.GetEntry("scos/Safety_en/js/app.js"));
            Assert.Equal("FR", TestZip.Read(archive, "scos/Safety_fr/story.html"));
        }

        [Fact]
        public async Task GeneratePackageAsync_2004_WritesSequencingInEachItemOnlyWhenUsed()
        {
            XNamespace cp = "http://www.imsglobal.org/xsd/imscp_v1p1", ss = "http://www.imsglobal.org/xsd/imsss";
            var config = TwoLanguageConfig("2004");
            config.CompletionSetByContent = false;
            config.ObjectiveSetByContent = true;
            // The same config object serves both passes, each with its own output file, so only
            // UseSequencing differs between them.
            foreach (var useSequencing in new[] { true, false })
            {
                config.UseSequencing = useSequencing;
                var output = Path.Combine(_zips.Folder, $"seq_{useSequencing}.zip");

                await _service.GeneratePackageAsync(config, output);

                using var archive = ZipFile.OpenRead(output);
                var manifest = XDocument.Parse(TestZip.Read(archive, "imsmanifest.xml"));
                var items = manifest.Descendants(cp + "item").ToList();
                // Two items, one per language with a package; the German row gets none.
                Assert.Equal(2, items.Count);
                if (!useSequencing)
                {
                    Assert.Empty(manifest.Descendants(ss + "sequencing"));
                    continue;
                }
                foreach (var item in items)
                {
                    // Each item carries its own sequencing block, and the flags are written as
                    // lowercase strings.
                    var controls = item.Element(ss + "sequencing")!.Element(ss + "deliveryControls")!;
                    Assert.Equal("false", (string?)controls.Attribute("completionSetByContent"));
                    Assert.Equal("true", (string?)controls.Attribute("objectiveSetByContent"));
                }
            }
        }

        [Fact]
        public async Task GeneratePackageAsync_WritesLandingPageFilesAndLogoAtRoot()
        {
            var config = TwoLanguageConfig("1.2");
            config.LandingPageSettings.ShowLogo = true;
            // The logo file is named brand.png, yet it is expected at the zip root as logo.png,
            // with the landing page's img pointing there.
            config.LandingPageSettings.LogoPath = Path.Combine(_zips.Folder, "brand.png");
            File.WriteAllText(config.LandingPageSettings.LogoPath, "PNG");
            var output = Path.Combine(_zips.Folder, "out.zip");

            await _service.GeneratePackageAsync(config, output);

            using var archive = ZipFile.OpenRead(output);
            var index = TestZip.Read(archive, "index.html");
            Assert.Contains("<script src=\"conf/conf.js\"></script>", index);
            Assert.Contains("<img src=\"logo.png\"", index);
            Assert.Equal("PNG", TestZip.Read(archive, "logo.png"));
            Assert.Contains(".launch-button", TestZip.Read(archive, "styles.css"));
            Assert.Contains("var API = {", TestZip.Read(archive, "scormAPI.js"));
            Assert.Contains("function initializeWrapper()", TestZip.Read(archive, "wrapper.js"));
            // conf.js lists each exported language with its label and launch file. The label
            // Français is expected exactly as written, and the row without a package is left out.
            var conf = TestZip.Read(archive, "conf/conf.js");
            Assert.Contains("{ lang: \"en\", label: \"English\", launchFile: \"index.html\" }", conf);
            Assert.Contains("{ lang: \"fr\", label: \"Français\", launchFile: \"story.html\" }", conf);
            Assert.DoesNotContain("\"de\"", conf);
        }

        [Fact]
        public void GeneratePreviewHtml_CarriesDesignAndLanguagesInline()
        {
            var config = TwoLanguageConfig("1.2");
            config.LandingPageSettings.BackgroundColor = "#224466";
            // The bare number 48 is expected to gain a px unit in the CSS.
            config.LandingPageSettings.TitleFontSize = "48";

            var html = _service.GeneratePreviewHtml(config);

            Assert.Contains("background-color: #224466;", html);
            Assert.Contains("font-size: 48px;", html);
            Assert.Contains("{ lang: \"fr\", label: \"Français\", launchFile: \"story.html\" }", html);
            Assert.Contains("function initializeWrapper()", html);
            // The preview is one standalone page with styles, language list and wrapper script
            // inlined, so no link to styles.css or conf/conf.js may remain.
            Assert.DoesNotContain("href=\"styles.css\"", html);
            Assert.DoesNotContain("src=\"conf/conf.js\"", html);
        }

        [Fact]
        public async Task GeneratePackageAsync_RejectsEntryThatEscapesTheFolder()
        {
            var config = new ScormConfiguration();
            // The second entry's ../ path points outside any folder it is extracted into.
            // Generation must throw IOException and leave no file at the output path.
            config.Languages.Add(Row("en", "English", _zips.Make("evil.zip", ("index.html", "x"), ("../evil.txt", "x")), "index.html"));
            var output = Path.Combine(_zips.Folder, "out.zip");

            await Assert.ThrowsAsync<IOException>(() => _service.GeneratePackageAsync(config, output));
            Assert.False(File.Exists(output));
        }
    }
}
