/*
 * Reads a SCORM ZIP package and fills a ScormPackageInfo with its course ID, title, version and
 * launch file, or with an error message. ParsePackage checks that the file exists, opens the
 * archive and finds an entry named imsmanifest.xml. It reads that entry as text and hands the
 * string, with the ZIP path, to ParseManifest. ParseManifest parses the XML and picks values from
 * the metadata, organizations and resources elements. It then sets IsValid by checking the launch
 * file, title and ID in that order, and reopens the archive to confirm the launch file is an
 * entry. Exceptions in both methods are caught and reported through ErrorMessage.
 */
using System.IO;
using System.IO.Compression;
using System.Xml.Linq;
using SCORM_Multi_Language_Wrapper.Models;

namespace SCORM_Multi_Language_Wrapper.Services
{
    /// <summary>
    /// Service for extracting and parsing SCORM package information
    /// </summary>
    public class ManifestParserService
    {
        /// <summary>
        /// Extract and parse SCORM package metadata
        /// </summary>
        /// <param name="zipFilePath">Path to the ZIP package</param>
        /// <returns>ScormPackageInfo with extracted metadata</returns>
        public ScormPackageInfo ParsePackage(string zipFilePath)
        {
            // Returned with only ErrorMessage set when the file or manifest is missing; on the
            // success path it is replaced by the object ParseManifest builds.
            var packageInfo = new ScormPackageInfo();
            
            try
            {
                if (!File.Exists(zipFilePath))
                {
                    packageInfo.ErrorMessage = "Package file does not exist.";
                    return packageInfo;
                }

                // Only the manifest text leaves this block; ParseManifest receives the path and
                // opens the archive again itself rather than reusing this handle.
                using (var archive = ZipFile.OpenRead(zipFilePath))
                {
                    // Find imsmanifest.xml (case-insensitive)
                    var manifestEntry = archive.Entries
                        .FirstOrDefault(e => 
                            e.FullName.EndsWith("imsmanifest.xml", StringComparison.OrdinalIgnoreCase) ||
                            e.Name.Equals("imsmanifest.xml", StringComparison.OrdinalIgnoreCase));

                    // The match above accepts any folder depth and takes the first hit in archive
                    // order, so a nested 'docs/imsmanifest.xml' listed before the root copy is the
                    // one read; null here means no entry matched at all.
                    if (manifestEntry == null)
                    {
                        packageInfo.ErrorMessage = "No imsmanifest.xml found in package. This may not be a valid SCORM package.";
                        return packageInfo;
                    }

                    // Read manifest content
                    using (var stream = manifestEntry.Open())
                    using (var reader = new StreamReader(stream))
                    {
                        // A StreamReader built without an encoding detects a byte-order mark and
                        // otherwise decodes as UTF-8.
                        var manifestXml = reader.ReadToEnd();
                        // Replaces packageInfo wholesale, so anything set on the earlier instance
                        // is discarded.
                        packageInfo = ParseManifest(manifestXml, zipFilePath);
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached for failures such as a corrupt ZIP or an unreadable entry; fields
                // already set are kept, but IsValid is forced false.
                packageInfo.IsValid = false;
                packageInfo.ErrorMessage = $"Error parsing package: {ex.Message}";
            }

            return packageInfo;
        }

        /// <summary>
        /// Parse imsmanifest.xml content to extract SCORM metadata
        /// </summary>
        private ScormPackageInfo ParseManifest(string manifestXml, string packagePath)
        {
            // Built from scratch here; every exit path, including the catch, returns this object.
            var packageInfo = new ScormPackageInfo();

            try
            {
                // XDocument.Parse throws on malformed XML, which the outer catch turns into an
                // 'Error parsing manifest XML' message.
                var doc = XDocument.Parse(manifestXml);
                var root = doc.Root;

                if (root == null)
                {
                    packageInfo.ErrorMessage = "Invalid manifest XML: no root element found.";
                    return packageInfo;
                }

                // Common namespaces for SCORM
                XNamespace nsImsCp = root.Name.Namespace;
                XNamespace nsAdlCp = root.GetNamespaceOfPrefix("adlcp") 
                    ?? "http://www.adlnet.org/xsd/adlcp_rootv1p2";
                
                // Try to find adlcp namespace with common alternatives
                if (nsAdlCp == null || nsAdlCp.ToString() == string.Empty)
                {
                    nsAdlCp = "http://www.adlnet.org/xsd/adlcp_v1p3";
                }

                // Extract course ID from identifier attribute
                var identifierAttr = root.Attribute("identifier");
                if (identifierAttr != null)
                {
                    // CourseId comes only from the root's unprefixed identifier attribute; when it
                    // is absent, CourseId stays unset and validation fails later, unless the
                    // launch file or title check fails first.
                    packageInfo.CourseId = identifierAttr.Value;
                }

                // Extract metadata
                var metadata = root.Element(nsImsCp + "metadata");
                // metadata is looked up in nsImsCp, the root element's own namespace, so it is
                // found only when it shares that namespace; otherwise it stays null and
                // ScormVersion is left unset.
                if (metadata != null)
                {
                    // Extract schema version
                    var schemaVersion = metadata.Element(nsImsCp + "schemaversion");
                    if (schemaVersion != null)
                    {
                        var versionValue = schemaVersion.Value.Trim();
                        // Normalize version: "1.2" -> "1.2", "2004 3rd Edition" -> "2004", "CAM 1.3" -> "2004"
                        if (versionValue.Contains("2004") || versionValue.Contains("CAM") || versionValue.Contains("1.3"))
                        {
                            // The tests run in order, so '2004 4th Edition', 'CAM 1.3' and plain
                            // '1.3' all become '2004', and a string containing both '1.3' and
                            // '1.2' also lands here because this branch is checked first.
                            packageInfo.ScormVersion = "2004";
                        }
                        else if (versionValue.Contains("1.2"))
                        {
                            packageInfo.ScormVersion = "1.2";
                        }
                        else
                        {
                            // Unrecognised values, for example 'SCORM 1.1', are stored verbatim
                            // after trimming.
                            packageInfo.ScormVersion = versionValue;
                        }
                    }
                }

                // Extract course title from organizations
                var organizations = root.Element(nsImsCp + "organizations");
                if (organizations != null)
                {
                    var defaultOrg = organizations.Attribute("default")?.Value;
                    // Without a default attribute, every organization matches and the first one is
                    // taken; with a default that names no organization, the result is null and the
                    // title is left to the metadata fallback.
                    var organization = organizations.Elements(nsImsCp + "organization")
                        .FirstOrDefault(org => org.Attribute("identifier")?.Value == defaultOrg || defaultOrg == null);

                    if (organization != null)
                    {
                        var title = organization.Element(nsImsCp + "title");
                        if (title != null)
                        {
                            packageInfo.CourseTitle = title.Value.Trim();
                        }
                    }
                }

                // Fallback: try to find title in metadata or elsewhere
                if (string.IsNullOrEmpty(packageInfo.CourseTitle))
                {
                    // Try lom title
                    var lomTitle = metadata?.Descendants().FirstOrDefault(e => e.Name.LocalName == "title");
                    // The search above matches by local name at any depth and in any namespace,
                    // and then takes the first langstring inside that title. A title without a
                    // langstring leaves CourseTitle empty, and a null metadata element makes
                    // lomTitle null too.
                    if (lomTitle != null)
                    {
                        var langString = lomTitle.Descendants().FirstOrDefault(e => e.Name.LocalName == "langstring");
                        if (langString != null)
                        {
                            packageInfo.CourseTitle = langString.Value.Trim();
                        }
                    }
                }

                // Extract launch file from resources
                var resources = root.Element(nsImsCp + "resources");
                if (resources != null)
                {
                    // Materialised once because the list may be scanned up to three times. The
                    // scormtype match compares attribute local names ignoring case, so
                    // adlcp:scormType in any namespace counts.
                    var resourceElements = resources.Elements(nsImsCp + "resource").ToList();
                    
                    // First, try to find resource with scormtype="sco"
                    var scoResource = resourceElements.FirstOrDefault(res =>
                        res.Attributes().FirstOrDefault(attr => 
                            attr.Name.LocalName.Equals("scormtype", StringComparison.OrdinalIgnoreCase) ||
                            attr.Name.LocalName.Equals("scormType", StringComparison.OrdinalIgnoreCase))
                            ?.Value.Equals("sco", StringComparison.OrdinalIgnoreCase) ?? false);

                    // If not found, try webcontent type
                    if (scoResource == null)
                    {
                        // The type attribute is read without a namespace, so only the unprefixed
                        // attribute is checked here.
                        scoResource = resourceElements.FirstOrDefault(res =>
                            res.Attribute("type")?.Value.Equals("webcontent", StringComparison.OrdinalIgnoreCase) ?? false);
                    }

                    // If still not found, take the first resource
                    if (scoResource == null)
                    {
                        // Takes the first resource in document order, whatever its type; this is
                        // null only when resources has no resource children in nsImsCp.
                        scoResource = resourceElements.FirstOrDefault();
                    }

                    if (scoResource != null)
                    {
                        // Check href attribute first
                        var hrefAttr = scoResource.Attribute("href");
                        // An href that is present but empty or missing falls through to the file
                        // scan below.
                        if (hrefAttr != null && !string.IsNullOrEmpty(hrefAttr.Value))
                        {
                            packageInfo.LaunchFile = hrefAttr.Value.Trim();
                        }
                        else
                        {
                            // Look for file elements within resource
                            // Common launch file names to prioritize
                            var commonLaunchFiles = new[] { "scormdriver/indexAPI.html", "indexAPI.html", "index_lms.html", "index_lms_html5.html",
                                                           "index.html", "story.html", "launch.html", "player.html" };
                            
                            var files = scoResource.Elements(nsImsCp + "file");
                            // Files are scanned in document order, and the first whose href equals
                            // or ends with any listed name wins, so 'content/story.html' matches
                            // 'story.html'. The list does not rank files: an earlier file beats a
                            // later one even if the later one matches an earlier name. Because the
                            // suffix test has no slash, 'mystory.html' also matches.
                            var launchFile = files.FirstOrDefault(f =>
                            {
                                var href = f.Attribute("href")?.Value;
                                if (string.IsNullOrEmpty(href)) return false;
                                
                                // Check if it matches common launch file patterns
                                return commonLaunchFiles.Any(cf => 
                                    href.Equals(cf, StringComparison.OrdinalIgnoreCase) ||
                                    href.EndsWith(cf, StringComparison.OrdinalIgnoreCase));
                            });

                            // If no common launch file found, take first HTML file
                            if (launchFile == null)
                            {
                                // The suffix test ignores case but accepts only '.html', so a file
                                // ending in '.htm' is not picked.
                                launchFile = files.FirstOrDefault(f => 
                                    f.Attribute("href")?.Value.EndsWith(".html", StringComparison.OrdinalIgnoreCase) ?? false);
                            }

                            if (launchFile != null)
                            {
                                // Set only when a file was chosen; if none was, LaunchFile stays
                                // empty and validation below reports it.
                                packageInfo.LaunchFile = launchFile.Attribute("href")?.Value.Trim() ?? string.Empty;
                            }
                        }
                    }
                }

                // Validate extracted information
                if (string.IsNullOrEmpty(packageInfo.LaunchFile))
                {
                    // Only the first missing field is reported: with neither a launch file nor a
                    // title, the message names the launch file.
                    packageInfo.ErrorMessage = "Could not determine launch file from manifest.";
                    packageInfo.IsValid = false;
                }
                else if (string.IsNullOrEmpty(packageInfo.CourseTitle))
                {
                    packageInfo.ErrorMessage = "Could not determine course title from manifest.";
                    packageInfo.IsValid = false;
                }
                else if (string.IsNullOrEmpty(packageInfo.CourseId))
                {
                    packageInfo.ErrorMessage = "Could not determine course ID from manifest.";
                    packageInfo.IsValid = false;
                }
                else
                {
                    packageInfo.IsValid = true;
                }

                // Verify launch file exists in package (case-insensitive)
                if (packageInfo.IsValid && !string.IsNullOrEmpty(packageInfo.LaunchFile))
                {
                    // Any exception while reopening or scanning the archive is swallowed, and the
                    // IsValid result set above stands.
                    try
                    {
                        using (var archive = ZipFile.OpenRead(packagePath))
                        {
                            // Backslashes become slashes on both sides. An entry counts when it
                            // equals the launch file or ends with '/' plus it, so 'index.html'
                            // matches 'course/index.html' but not 'myindex.html'.
                            var normalizedLaunchFile = packageInfo.LaunchFile.Replace('\\', '/');
                            var fileExists = archive.Entries.Any(e =>
                            {
                                var normalizedEntry = e.FullName.Replace('\\', '/');
                                return normalizedEntry.Equals(normalizedLaunchFile, StringComparison.OrdinalIgnoreCase) ||
                                       normalizedEntry.EndsWith("/" + normalizedLaunchFile, StringComparison.OrdinalIgnoreCase);
                            });

                            if (!fileExists)
                            {
                                packageInfo.ErrorMessage = $"Launch file '{packageInfo.LaunchFile}' not found in package.";
                                packageInfo.IsValid = false;
                            }
                        }
                    }
                    catch
                    {
                        // If we can't verify, assume it's okay (might be a path issue)
                    }
                }
            }
            catch (Exception ex)
            {
                // Covers XML parse errors and any other exception thrown before the verification
                // block; fields set so far are kept but IsValid is forced false.
                packageInfo.IsValid = false;
                packageInfo.ErrorMessage = $"Error parsing manifest XML: {ex.Message}";
            }

            return packageInfo;
        }
    }
}
