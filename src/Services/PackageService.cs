using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using SCORM_Multi_Language_Wrapper.Models;

namespace SCORM_Multi_Language_Wrapper.Services
{
    public class PackageService
    {
        public async Task GeneratePackageAsync(ScormConfiguration config, string outputPath)
        {
            await Task.Run(() =>
            {
                // Create temporary directory for package files
                string tempDir = Path.Combine(Path.GetTempPath(), $"scorm_build_{Guid.NewGuid()}");
                
                try
                {
                    Directory.CreateDirectory(tempDir);

                    // Create scos directory under temp
                    string scosDir = Path.Combine(tempDir, "scos");
                    Directory.CreateDirectory(scosDir);

                    // Extract language packages to scos subdirectory
                    foreach (var lang in config.Languages.Where(l => l.HasPackage))
                    {
                        string langDir = Path.Combine(scosDir, $"{config.ScoRootFolder}_{lang.Language}");
                        Directory.CreateDirectory(langDir);

                        // Extract or copy SCO content
                        ExtractPackageWithRootHandling(lang.ZipFilePath, langDir);
                    }

                    // Generate imsmanifest.xml at root of temp directory
                    string manifestContent = GenerateManifest(config);
                    File.WriteAllText(Path.Combine(tempDir, "imsmanifest.xml"), manifestContent);

                    // Landing page files at the root, where index.html links them
                    File.WriteAllText(Path.Combine(tempDir, "index.html"), GenerateIndexHtml(config));
                    File.WriteAllText(Path.Combine(tempDir, "styles.css"), GenerateStylesCss(config));
                    Directory.CreateDirectory(Path.Combine(tempDir, "conf"));
                    File.WriteAllText(Path.Combine(tempDir, "conf", "conf.js"), GenerateConfigurationJs(config));
                    File.WriteAllText(Path.Combine(tempDir, "scormAPI.js"), GenerateScormApiJs());
                    File.WriteAllText(Path.Combine(tempDir, "wrapper.js"), GenerateWrapperJs());
                    var landing = config.LandingPageSettings;
                    if (landing.ShowLogo && !string.IsNullOrEmpty(landing.LogoPath))
                    {
                        File.Copy(landing.LogoPath, Path.Combine(tempDir, $"logo{Path.GetExtension(landing.LogoPath)}"));
                    }

                    // Create the final ZIP file - files at root, scos folder will contain all language SCOs
                    if (File.Exists(outputPath))
                    {
                        File.Delete(outputPath);
                    }
                    
                    ZipFile.CreateFromDirectory(tempDir, outputPath);
                }
                finally
                {
                    // Clean up temp directory
                    if (Directory.Exists(tempDir))
                    {
                        try
                        {
                            Directory.Delete(tempDir, recursive: true);
                        }
                        catch
                        {
                            // Ignore cleanup errors
                        }
                    }
                }
            });
        }

        public string GeneratePreviewHtml(ScormConfiguration config)
        {
            return GenerateIndexHtml(config, isPreview: true);
        }

        private string GenerateConfigurationJs(ScormConfiguration config)
        {
            var sb = new StringBuilder();
            
            sb.AppendLine("var SCORM_CONFIG = {");
            sb.AppendLine($"  COURSE_ID: \"{EscapeJs(config.CourseId)}\",");
            sb.AppendLine($"  SCO_ROOT_FOLDER: \"{EscapeJs(config.ScoRootFolder)}\",");
            sb.AppendLine("  SCOS: [");
            
            foreach (var lang in config.Languages.Where(l => l.HasPackage))
            {
                string launchFile = !string.IsNullOrEmpty(lang.DetectedLaunchFile) 
                    ? lang.DetectedLaunchFile 
                    : config.ScoLaunchFile;
                
                sb.AppendLine($"    {{ lang: \"{EscapeJs(lang.Language)}\", label: \"{EscapeJs(lang.Label)}\", launchFile: \"{EscapeJs(launchFile)}\" }},");
            }
            
            sb.AppendLine("  ],");
            sb.AppendLine($"  COURSE_TITLE: \"{EscapeJs(config.CourseTitle)}\",");
            sb.AppendLine($"  DIRECTIONS: \"{EscapeJs(config.Directions)}\",");
            sb.AppendLine($"  SELECTED_TEXT: \"{EscapeJs(config.SelectedText)}\",");
            sb.AppendLine($"  LAUNCH_COURSE_TEXT: \"{EscapeJs(config.LaunchCourseText)}\",");
            sb.AppendLine($"  DEFAULT_LANGUAGE: \"{EscapeJs(config.DefaultLanguage)}\",");
            sb.AppendLine($"  AUTO_INITIALIZE: {config.AutoInitialize.ToString().ToLower()},");
            sb.AppendLine($"  AUTO_TERMINATE: {config.AutoTerminate.ToString().ToLower()},");
            sb.AppendLine($"  PERSISTENCE_TYPE: \"{EscapeJs(config.PersistenceType)}\",");
            sb.AppendLine($"  SUSPEND_DATA_DELIMITER: \"{EscapeJs(config.SuspendDataDelimiter)}\",");
            sb.AppendLine($"  ENABLE_CONSOLE: {config.EnableConsole.ToString().ToLower()},");
            sb.AppendLine($"  ENABLE_ERROR_PAGE: {config.EnableErrorPage.ToString().ToLower()},");
            sb.AppendLine($"  SCORM_VERSION: \"{EscapeJs(config.ScormVersion)}\"");
            sb.AppendLine("};");

            return sb.ToString();
        }

        private string GenerateIndexHtml(ScormConfiguration config, bool isPreview = false)
        {
            string logoHtml = "";
            if (config.LandingPageSettings.ShowLogo && !string.IsNullOrEmpty(config.LandingPageSettings.LogoPath))
            {
                string logoExtension = Path.GetExtension(config.LandingPageSettings.LogoPath);
                string logoSrc = isPreview ? config.LandingPageSettings.LogoPath : $"logo{logoExtension}";
                logoHtml = $"<img src=\"{logoSrc}\" alt=\"Logo\" class=\"logo\" />";
            }

            // The preview is one file opened from the temp folder, so it carries its stylesheet
            // and scripts inline; the exported page links the files beside it.
            string headAssets = isPreview
                ? $"<style>\n{GenerateStylesCss(config)}\n</style>\n<script>\n{GenerateConfigurationJs(config)}\n{GenerateScormApiJs()}\n{GenerateWrapperJs()}\n</script>"
                : @"<link rel=""stylesheet"" href=""styles.css"">
    <script src=""conf/conf.js""></script>
    <script src=""scormAPI.js""></script>
    <script src=""wrapper.js""></script>";

            return $@"<!DOCTYPE html>
<html lang=""en"">
<head>
    <meta charset=""UTF-8"">
    <meta name=""viewport"" content=""width=device-width, initial-scale=1.0"">
    <title>{EscapeHtml(config.CourseTitle)}</title>
    {headAssets}
</head>
<body>
    <div class=""container"">
        <div class=""content-wrapper"">
            {logoHtml}
            <h1 class=""course-title"">{EscapeHtml(config.CourseTitle)}</h1>
            <p class=""directions"">{EscapeHtml(config.Directions)}</p>
            
            <div class=""language-selector"" id=""languageSelector"">
                <!-- Languages will be populated by JavaScript -->
            </div>
            
            <div class=""selection-info"" id=""selectionInfo"" style=""display: none;"">
                <p id=""selectedLanguageText""></p>
            </div>
            
            <button class=""launch-button"" id=""launchButton"" style=""display: none;"">
                {EscapeHtml(config.LaunchCourseText)}
            </button>
        </div>
    </div>

    <iframe id=""scoFrame"" style=""display: none; width: 100%; height: 100%; border: none; position: fixed; top: 0; left: 0;""></iframe>

    <script>
        document.addEventListener('DOMContentLoaded', function() {{
            initializeWrapper();
        }});
    </script>
</body>
</html>";
        }

        private string GenerateStylesCss(ScormConfiguration config)
        {
            var landing = config.LandingPageSettings;
            
            return $@"* {{
    margin: 0;
    padding: 0;
    box-sizing: border-box;
}}

body {{
    font-family: {landing.FontFamily};
    background-color: {landing.BackgroundColor};
    color: {landing.PrimaryColor};
    min-height: 100vh;
    display: flex;
    justify-content: center;
    align-items: center;
}}

.container {{
    width: 100%;
    max-width: 800px;
    padding: 40px 20px;
}}

.content-wrapper {{
    background: {landing.BackgroundColor};
    padding: 60px 40px;
    border-radius: 8px;
    box-shadow: 0 4px 20px rgba(0, 0, 0, 0.1);
    text-align: center;
}}

.logo {{
    max-width: 200px;
    max-height: 100px;
    margin-bottom: 30px;
    object-fit: contain;
}}

.course-title {{
    font-size: {landing.TitleFontSize}px;
    font-weight: 600;
    color: {landing.PrimaryColor};
    margin-bottom: 20px;
    line-height: 1.2;
}}

.directions {{
    font-size: {landing.DirectionsFontSize}px;
    color: {landing.SecondaryColor};
    margin-bottom: 40px;
    line-height: 1.6;
}}

.language-selector {{
    display: flex;
    flex-direction: column;
    gap: 15px;
    margin-bottom: 30px;
}}

.language-option {{
    background: transparent;
    border: 2px solid {landing.PrimaryColor};
    padding: 15px 30px;
    border-radius: 6px;
    cursor: pointer;
    font-size: 16px;
    color: {landing.PrimaryColor};
    transition: all 0.3s ease;
    font-family: inherit;
    text-align: center;
}}

.language-option:hover {{
    background: {landing.PrimaryColor};
    color: {landing.BackgroundColor};
    transform: translateY(-2px);
    box-shadow: 0 4px 12px rgba(0, 0, 0, 0.15);
}}

.language-option.selected {{
    background: {landing.PrimaryColor};
    color: {landing.BackgroundColor};
    font-weight: 600;
}}

.selection-info {{
    margin: 30px 0;
    padding: 20px;
    background: rgba(0, 0, 0, 0.03);
    border-radius: 6px;
}}

.selection-info p {{
    color: {landing.SecondaryColor};
    font-size: 14px;
}}

.launch-button {{
    background: {landing.ButtonColor};
    color: {landing.ButtonTextColor};
    border: none;
    padding: 18px 50px;
    font-size: 18px;
    font-weight: 600;
    border-radius: 6px;
    cursor: pointer;
    transition: all 0.3s ease;
    font-family: inherit;
    margin-top: 20px;
}}

.launch-button:hover {{
    background: {landing.ButtonHoverColor};
    transform: translateY(-2px);
    box-shadow: 0 6px 20px rgba(0, 0, 0, 0.2);
}}

.launch-button:active {{
    transform: translateY(0);
}}

@media (max-width: 768px) {{
    .content-wrapper {{
        padding: 40px 30px;
    }}
    
    .course-title {{
        font-size: 24px;
    }}
    
    .directions {{
        font-size: 14px;
    }}
    
    .language-option {{
        padding: 12px 20px;
        font-size: 14px;
    }}
    
    .launch-button {{
        padding: 15px 40px;
        font-size: 16px;
    }}
}}

{landing.CustomCss}";
        }

        private string GenerateScormApiJs()
        {
            return @"// SCORM API Wrapper - Connects wrapper to LMS
// Based on: https://github.com/example-author/multi-lang-sco

var API = {
    _lmsAPI: null,
    _initialized: false,
    _isProxy: true, // Mark this as our proxy wrapper
    
    // Find the real LMS API in parent windows
    _findAPI: function(win) {
        var attempts = 0;
        var maxAttempts = 500;
        
        // Start from parent (not current window to avoid finding ourselves)
        while (win.parent != null && win.parent != win) {
            attempts++;
            if (attempts > maxAttempts) {
                console.error('SCORM API search exceeded max attempts');
                return null;
            }
            
            win = win.parent;
            
            // Check if this window has an API
            if (win.API && typeof win.API.LMSInitialize === 'function') {
                // Accept either our proxy wrapper OR the real LMS API
                // Our proxy has _isProxy, nested proxies would have _findAPI but no _isProxy
                if (win.API._isProxy || typeof win.API._findAPI === 'undefined') {
                    return win.API; // Found usable API (proxy or LMS)!
                }
            }
        }
        
        console.error('SCORM API not found');
        return null;
    },
    
    _getAPI: function() {
        if (this._lmsAPI == null) {
            this._lmsAPI = this._findAPI(window);
        }
        return this._lmsAPI;
    },
    
    LMSInitialize: function(parameter) {
        console.log('[Wrapper API] LMSInitialize called, _initialized=' + this._initialized);
        
        // If already initialized, just return success
        if (this._initialized) {
            console.log('[Wrapper API] Already initialized, returning true');
            return ""true"";
        }
        
        var api = this._getAPI();
        if (api == null) {
            console.error('[Wrapper API] Cannot find parent API');
            return ""false"";
        }
        
        console.log('[Wrapper API] Found parent API, _isProxy=' + api._isProxy + ', _initialized=' + api._initialized);
        
        // If we found another proxy that's already initialized, we're good
        if (api._isProxy && api._initialized) {
            console.log('[Wrapper API] Parent proxy is initialized, marking self as initialized');
            this._initialized = true;
            return ""true"";
        }
        
        // Otherwise, initialize with the LMS
        console.log('[Wrapper API] Calling LMSInitialize on parent');
        var result = api.LMSInitialize(parameter);
        console.log('[Wrapper API] Parent returned: ' + result);
        this._initialized = (result === ""true"");
        return result;
    },
    
    LMSFinish: function(parameter) {
        // If not initialized, just return success
        if (!this._initialized) {
            return ""true"";
        }
        
        var api = this._getAPI();
        if (api == null) return ""false"";
        
        // Don't actually terminate if we're a nested call (SCO finishing, not wrapper)
        // The wrapper will handle the final termination
        if (api._isProxy) {
            return ""true"";
        }
        
        var result = api.LMSFinish(parameter);
        this._initialized = false;
        return result;
    },
    
    LMSGetValue: function(element) {
        var api = this._getAPI();
        if (api == null) return """";
        return api.LMSGetValue(element);
    },
    
    LMSSetValue: function(element, value) {
        var api = this._getAPI();
        if (api == null) return ""false"";
        return api.LMSSetValue(element, value);
    },
    
    LMSCommit: function(parameter) {
        var api = this._getAPI();
        if (api == null) return ""false"";
        return api.LMSCommit(parameter);
    },
    
    LMSGetLastError: function() {
        var api = this._getAPI();
        if (api == null) return ""0"";
        return api.LMSGetLastError();
    },
    
    LMSGetErrorString: function(errorCode) {
        var api = this._getAPI();
        if (api == null) return """";
        return api.LMSGetErrorString(errorCode);
    },
    
    LMSGetDiagnostic: function(errorCode) {
        var api = this._getAPI();
        if (api == null) return """";
        return api.LMSGetDiagnostic(errorCode);
    }
};

// SCORM 2004 API (for compatibility)
var API_1484_11 = {
    _lmsAPI: null,
    _initialized: false,
    _isProxy: true, // Mark this as our proxy wrapper
    
    _findAPI: function(win) {
        var attempts = 0;
        var maxAttempts = 500;
        
        while (win.parent != null && win.parent != win) {
            attempts++;
            if (attempts > maxAttempts) {
                console.error('SCORM 2004 API search exceeded max attempts');
                return null;
            }
            
            win = win.parent;
            
            // Look for SCORM 2004 API
            if (win.API_1484_11 && typeof win.API_1484_11.Initialize === 'function') {
                // Accept either our proxy wrapper OR the real LMS API
                if (win.API_1484_11._isProxy || typeof win.API_1484_11._findAPI === 'undefined') {
                    return win.API_1484_11;
                }
            }
        }
        
        console.error('SCORM 2004 API not found');
        return null;
    },
    
    _getAPI: function() {
        if (this._lmsAPI == null) {
            this._lmsAPI = this._findAPI(window);
        }
        return this._lmsAPI;
    },
    
    Initialize: function(parameter) {
        // If already initialized, just return success
        if (this._initialized) {
            return ""true"";
        }
        
        var api = this._getAPI();
        if (api == null) return ""false"";
        
        // If we found another proxy that's already initialized, we're good
        if (api._isProxy && api._initialized) {
            this._initialized = true;
            return ""true"";
        }
        
        // Otherwise, initialize with the LMS
        var result = api.Initialize(parameter);
        this._initialized = (result === ""true"");
        return result;
    },
    
    Terminate: function(parameter) {
        // If not initialized, just return success
        if (!this._initialized) {
            return ""true"";
        }
        
        var api = this._getAPI();
        if (api == null) return ""false"";
        
        // Don't actually terminate if we're a nested call (SCO finishing, not wrapper)
        // The wrapper will handle the final termination
        if (api._isProxy) {
            return ""true"";
        }
        
        var result = api.Terminate(parameter);
        this._initialized = false;
        return result;
    },
    
    GetValue: function(element) {
        var api = this._getAPI();
        if (api == null) return """";
        return api.GetValue(element);
    },
    
    SetValue: function(element, value) {
        var api = this._getAPI();
        if (api == null) return ""false"";
        return api.SetValue(element, value);
    },
    
    Commit: function(parameter) {
        var api = this._getAPI();
        if (api == null) return ""false"";
        return api.Commit(parameter);
    },
    
    GetLastError: function() {
        var api = this._getAPI();
        if (api == null) return ""0"";
        return api.GetLastError();
    },
    
    GetErrorString: function(errorCode) {
        var api = this._getAPI();
        if (api == null) return """";
        return api.GetErrorString(errorCode);
    },
    
    GetDiagnostic: function(errorCode) {
        var api = this._getAPI();
        if (api == null) return """";
        return api.GetDiagnostic(errorCode);
    }
};";
        }

        private string GenerateWrapperJs()
        {
            return @"// Multi-Language SCORM Wrapper
var selectedLanguage = null;
var wrapperInitialized = false;

function initializeWrapper() {
    console.log('[Wrapper] initializeWrapper called');
    
    if (typeof SCORM_CONFIG === 'undefined') {
        console.error('[Wrapper] SCORM_CONFIG not found');
        return;
    }

    // Auto-initialize if configured
    if (SCORM_CONFIG.AUTO_INITIALIZE) {
        console.log('[Wrapper] Calling API.LMSInitialize');
        var initResult = API.LMSInitialize('');
        console.log('[Wrapper] LMSInitialize returned: ' + initResult);
        
        if (initResult === 'true') {
            wrapperInitialized = true;
            console.log('[Wrapper] Successfully initialized with LMS');
        } else {
            console.error('[Wrapper] Failed to initialize with LMS');
            // Continue anyway to allow language selection
            wrapperInitialized = true; // Allow UI to work even if LMS unavailable
        }
    } else {
        wrapperInitialized = true;
    }

    // Load saved language preference
    loadLanguagePreference();

    // Populate language options
    populateLanguages();

    // Setup launch button
    document.getElementById('launchButton').addEventListener('click', launchCourse);

    // Auto-terminate on window close
    if (SCORM_CONFIG.AUTO_TERMINATE) {
        window.addEventListener('beforeunload', function() {
            console.log('[Wrapper] Window closing, calling LMSFinish');
            API.LMSFinish('');
        });
    }
}

function loadLanguagePreference() {
    var savedLang = null;
    
    if (SCORM_CONFIG.PERSISTENCE_TYPE === 'suspend_data') {
        var suspendData = API.LMSGetValue('cmi.suspend_data');
        if (suspendData) {
            var parts = suspendData.split(SCORM_CONFIG.SUSPEND_DATA_DELIMITER);
            if (parts.length > 0) {
                savedLang = parts[0];
            }
        }
    } else {
        savedLang = localStorage.getItem(SCORM_CONFIG.COURSE_ID + '_language');
    }

    if (savedLang && SCORM_CONFIG.SCOS.some(s => s.lang === savedLang)) {
        selectedLanguage = savedLang;
    } else {
        selectedLanguage = SCORM_CONFIG.DEFAULT_LANGUAGE;
    }
}

function populateLanguages() {
    var selector = document.getElementById('languageSelector');
    selector.innerHTML = '';

    SCORM_CONFIG.SCOS.forEach(function(sco) {
        var button = document.createElement('button');
        button.className = 'language-option';
        button.textContent = sco.label;
        
        if (sco.lang === selectedLanguage) {
            button.classList.add('selected');
            showSelection(sco.label);
        }

        button.addEventListener('click', function() {
            selectLanguage(sco.lang, sco.label);
        });

        selector.appendChild(button);
    });
}

function selectLanguage(lang, label) {
    selectedLanguage = lang;
    
    // Update UI
    var buttons = document.querySelectorAll('.language-option');
    buttons.forEach(function(btn) {
        btn.classList.remove('selected');
    });
    event.target.classList.add('selected');

    // Save preference
    saveLanguagePreference();

    // Show selection info
    showSelection(label);
}

function showSelection(label) {
    var selectionInfo = document.getElementById('selectionInfo');
    var selectedText = document.getElementById('selectedLanguageText');
    var launchButton = document.getElementById('launchButton');

    selectedText.textContent = SCORM_CONFIG.SELECTED_TEXT.replace('%s', label);
    selectionInfo.style.display = 'block';
    launchButton.style.display = 'inline-block';
}

function saveLanguagePreference() {
    if (SCORM_CONFIG.PERSISTENCE_TYPE === 'suspend_data') {
        var existingData = API.LMSGetValue('cmi.suspend_data');
        var realData = '';
        
        if (existingData && existingData.includes(SCORM_CONFIG.SUSPEND_DATA_DELIMITER)) {
            var parts = existingData.split(SCORM_CONFIG.SUSPEND_DATA_DELIMITER);
            realData = parts.slice(1).join(SCORM_CONFIG.SUSPEND_DATA_DELIMITER);
        }
        
        var newData = selectedLanguage + SCORM_CONFIG.SUSPEND_DATA_DELIMITER + realData;
        API.LMSSetValue('cmi.suspend_data', newData);
        API.LMSCommit('');
    } else {
        localStorage.setItem(SCORM_CONFIG.COURSE_ID + '_language', selectedLanguage);
    }
}

function launchCourse() {
    console.log('[Wrapper] launchCourse called, wrapperInitialized=' + wrapperInitialized);
    
    if (!wrapperInitialized) {
        alert('Please wait, initializing...');
        return;
    }
    
    if (!selectedLanguage) {
        alert('Please select a language first.');
        return;
    }

    // Find the selected language's launch file
    var selectedSco = SCORM_CONFIG.SCOS.find(function(sco) {
        return sco.lang === selectedLanguage;
    });

    if (!selectedSco || !selectedSco.launchFile) {
        alert('Launch file not found for selected language.');
        return;
    }

    console.log('[Wrapper] Launching SCO for language: ' + selectedLanguage);
    var scoPath = 'scos/' + SCORM_CONFIG.SCO_ROOT_FOLDER + '_' + selectedLanguage + '/' + selectedSco.launchFile;
    console.log('[Wrapper] SCO path: ' + scoPath);
    
    var frame = document.getElementById('scoFrame');
    frame.src = scoPath;
    frame.style.display = 'block';
    document.querySelector('.container').style.display = 'none';
    
    console.log('[Wrapper] SCO iframe loaded, SCO should now find API in parent (this window)');
}";
        }

        private string GenerateManifest(ScormConfiguration config)
        {
            if (config.ScormVersion == "2004")
            {
                return GenerateManifest2004(config);
            }
            return GenerateManifest12(config);
        }

        private string GenerateManifest12(ScormConfiguration config)
        {
            var sb = new StringBuilder();
            
            // Build organization items for each language
            foreach (var lang in config.Languages.Where(l => !string.IsNullOrEmpty(l.ZipFilePath)))
            {
                string itemId = $"ITEM_{lang.Language}";
                string resourceId = $"RES_{lang.Language}";
                // Use language label, fallback to language code
                string labelText = string.IsNullOrEmpty(lang.Label) ? lang.Language : lang.Label;
                
                sb.AppendLine($"      <item identifier=\"{itemId}\" identifierref=\"{resourceId}\">");
                sb.AppendLine($"        <title>{EscapeXml(labelText)}</title>");
                sb.AppendLine($"      </item>");
            }

            // Build resources
            var resources = new StringBuilder();
            
            foreach (var lang in config.Languages.Where(l => l.HasPackage))
            {
                string resourceId = $"RES_{lang.Language}";
                string launchFile = !string.IsNullOrEmpty(lang.DetectedLaunchFile) 
                    ? lang.DetectedLaunchFile 
                    : config.ScoLaunchFile;
                // Files are in scos/rootFolder_language/ directory
                string resourcePath = $"scos/{EscapeXml(config.ScoRootFolder)}_{EscapeXml(lang.Language)}/{EscapeXml(launchFile)}";
                
                resources.AppendLine($"    <resource identifier=\"{resourceId}\" type=\"webcontent\" adlcp:scormtype=\"sco\" href=\"{resourcePath}\">");
                resources.AppendLine($"      <file href=\"{resourcePath}\" />");
                resources.AppendLine($"    </resource>");
            }

            return $@"<?xml version=""1.0"" encoding=""UTF-8""?>
<manifest identifier=""{EscapeXml(config.CourseId)}"" version=""1.0""
          xmlns=""http://www.imsproject.org/xsd/imscp_rootv1p1p2""
          xmlns:adlcp=""http://www.adlnet.org/xsd/adlcp_rootv1p2""
          xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""
          xsi:schemaLocation=""http://www.imsproject.org/xsd/imscp_rootv1p1p2 imscp_rootv1p1p2.xsd
                              http://www.imsglobal.org/xsd/imsmd_rootv1p2p1 imsmd_rootv1p2p1.xsd
                              http://www.adlnet.org/xsd/adlcp_rootv1p2 adlcp_rootv1p2.xsd"">
  <metadata>
    <schema>ADL SCORM</schema>
    <schemaversion>1.2</schemaversion>
  </metadata>
  <organizations default=""ORG1"">
    <organization identifier=""ORG1"">
      <title>{EscapeXml(config.CourseTitle)}</title>
{sb}    </organization>
  </organizations>
  <resources>
{resources}  </resources>
</manifest>";
        }

        private string GenerateManifest2004(ScormConfiguration config)
        {
            var sb = new StringBuilder();
            
            // Build organization items for each language
            foreach (var lang in config.Languages.Where(l => !string.IsNullOrEmpty(l.ZipFilePath)))
            {
                string itemId = $"ITEM_{lang.Language}";
                string resourceId = $"RES_{lang.Language}";
                // Use language label, fallback to language code
                string labelText = string.IsNullOrEmpty(lang.Label) ? lang.Language : lang.Label;
                
                sb.AppendLine($"      <item identifier=\"{itemId}\" identifierref=\"{resourceId}\" isvisible=\"true\">");
                sb.AppendLine($"        <title>{EscapeXml(labelText)}</title>");
                if (config.UseSequencing)
                {
                    sb.AppendLine($"        <imsss:sequencing>");
                    sb.AppendLine($"          <imsss:deliveryControls completionSetByContent=\"{config.CompletionSetByContent.ToString().ToLower()}\" objectiveSetByContent=\"{config.ObjectiveSetByContent.ToString().ToLower()}\" />");
                    sb.AppendLine($"        </imsss:sequencing>");
                }
                sb.AppendLine($"      </item>");
            }

            // Build resources
            var resources = new StringBuilder();
            
            foreach (var lang in config.Languages.Where(l => l.HasPackage))
            {
                string resourceId = $"RES_{lang.Language}";
                string launchFile = !string.IsNullOrEmpty(lang.DetectedLaunchFile) 
                    ? lang.DetectedLaunchFile 
                    : config.ScoLaunchFile;
                // Files are in scos/rootFolder_language/ directory
                string resourcePath = $"scos/{EscapeXml(config.ScoRootFolder)}_{EscapeXml(lang.Language)}/{EscapeXml(launchFile)}";
                
                resources.AppendLine($"    <resource identifier=\"{resourceId}\" type=\"webcontent\" adlcp:scormType=\"sco\" href=\"{resourcePath}\">");
                resources.AppendLine($"      <file href=\"{resourcePath}\" />");
                resources.AppendLine($"    </resource>");
            }

            return $@"<?xml version=""1.0"" encoding=""UTF-8""?>
<manifest identifier=""{EscapeXml(config.CourseId)}"" version=""1.0""
          xmlns=""http://www.imsglobal.org/xsd/imscp_v1p1""
          xmlns:adlcp=""http://www.adlnet.org/xsd/adlcp_v1p3""
          xmlns:adlseq=""http://www.adlnet.org/xsd/adlseq_v1p3""
          xmlns:adlnav=""http://www.adlnet.org/xsd/adlnav_v1p3""
          xmlns:imsss=""http://www.imsglobal.org/xsd/imsss""
          xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""
          xsi:schemaLocation=""
            http://www.imsglobal.org/xsd/imscp_v1p1                 imscp_v1p1.xsd
            http://www.adlnet.org/xsd/adlcp_v1p3                    adlcp_v1p3.xsd
            http://www.adlnet.org/xsd/adlseq_v1p3                   adlseq_v1p3.xsd
            http://www.adlnet.org/xsd/adlnav_v1p3                   adlnav_v1p3.xsd
            http://www.imsglobal.org/xsd/imsss                      imsss_v1p0.xsd"">
  <metadata>
    <schema>ADL SCORM</schema>
    <schemaversion>2004 4th Edition</schemaversion>
  </metadata>
  <organizations default=""ORG1"">
    <organization identifier=""ORG1"">
      <title>{EscapeXml(config.CourseTitle)}</title>
{sb}    </organization>
  </organizations>
  <resources>
{resources}  </resources>
</manifest>";
        }

        private string EscapeJs(string input)
        {
            return input.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\r", "").Replace("\n", "\\n");
        }

        private string EscapeHtml(string input)
        {
            return input
                .Replace("&", "&amp;")
                .Replace("<", "&lt;")
                .Replace(">", "&gt;")
                .Replace("\"", "&quot;");
        }

        private string EscapeXml(string input)
        {
            return input
                .Replace("&", "&amp;")
                .Replace("<", "&lt;")
                .Replace(">", "&gt;")
                .Replace("\"", "&quot;")
                .Replace("'", "&apos;");
        }

        private void ExtractPackageWithRootHandling(string zipFilePath, string targetDir)
        {
            using (var archive = ZipFile.OpenRead(zipFilePath))
            {
                // Filter out directory entries
                var entries = archive.Entries.Where(e => 
                    !string.IsNullOrEmpty(e.FullName) && 
                    !e.FullName.EndsWith("/") && 
                    !string.IsNullOrEmpty(e.Name)
                ).ToList();
                
                if (entries.Count == 0)
                {
                    // No files, just extract normally
                    ZipFile.ExtractToDirectory(zipFilePath, targetDir);
                    return;
                }

                // Check if there's a common root folder
                var paths = entries.Select(e => e.FullName.Replace('\\', '/').TrimStart('/')).ToList();
                var commonRoot = FindCommonRootFolder(paths);
                
                string targetRoot = Path.GetFullPath(targetDir);
                if (!targetRoot.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    targetRoot += Path.DirectorySeparatorChar;
                }

                // Extract files, stripping the common root folder if found
                foreach (var entry in entries)
                {
                    if (!string.IsNullOrEmpty(entry.FullName) && !string.IsNullOrEmpty(entry.Name))
                    {
                        string relativePath = entry.FullName.Replace('\\', '/').TrimStart('/');
                        
                        // Strip common root folder if present
                        if (!string.IsNullOrEmpty(commonRoot))
                        {
                            string rootWithSlash = commonRoot.EndsWith("/") ? commonRoot : commonRoot + "/";
                            if (relativePath.StartsWith(rootWithSlash, StringComparison.OrdinalIgnoreCase))
                            {
                                relativePath = relativePath.Substring(rootWithSlash.Length);
                            }
                            else if (relativePath.Equals(commonRoot.TrimEnd('/'), StringComparison.OrdinalIgnoreCase))
                            {
                                // Skip root folder entry itself
                                continue;
                            }
                        }
                        
                        if (!string.IsNullOrEmpty(relativePath))
                        {
                            // Remove leading slash if any
                            relativePath = relativePath.TrimStart('/');
                            
                            // Convert to platform-specific path separator and combine with target directory
                            relativePath = relativePath.Replace('/', Path.DirectorySeparatorChar);
                            string targetPath = Path.GetFullPath(Path.Combine(targetDir, relativePath));
                            if (!targetPath.StartsWith(targetRoot, StringComparison.OrdinalIgnoreCase))
                            {
                                throw new IOException($"Archive entry '{entry.FullName}' resolves outside the extraction folder.");
                            }
                            
                            // Ensure the directory exists
                            var directory = Path.GetDirectoryName(targetPath);
                            if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                            {
                                Directory.CreateDirectory(directory);
                            }
                            
                            // Extract the file
                            try
                            {
                                entry.ExtractToFile(targetPath, overwrite: true);
                            }
                            catch (DirectoryNotFoundException)
                            {
                                // If directory creation failed, try creating it again
                                if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                                {
                                    Directory.CreateDirectory(directory);
                                }
                                entry.ExtractToFile(targetPath, overwrite: true);
                            }
                        }
                    }
                }
            }
        }

        private string FindCommonRootFolder(List<string> paths)
        {
            if (paths.Count == 0)
                return string.Empty;
            
            // Normalize paths and filter out empty ones
            var normalizedPaths = paths
                .Select(p => p.Trim().Replace('\\', '/').TrimStart('/'))
                .Where(p => !string.IsNullOrEmpty(p))
                .ToList();
            
            if (normalizedPaths.Count == 0)
                return string.Empty;
            
            // Get the first folder of the first path
            var firstParts = normalizedPaths[0].Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (firstParts.Length == 0)
                return string.Empty;
            
            string firstFolder = firstParts[0];
            
            // Keep only paths that point to files
            var filePaths = normalizedPaths.Where(p => 
                p.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Length > 1 ||
                (!p.EndsWith("/") && !string.IsNullOrEmpty(Path.GetFileName(p)))
            ).ToList();
            
            if (filePaths.Count == 0)
                return string.Empty;
            
            bool allStartWithSameFolder = filePaths.All(p =>
            {
                var parts = p.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                return parts.Length > 0 && parts[0].Equals(firstFolder, StringComparison.OrdinalIgnoreCase);
            });
            
            if (allStartWithSameFolder)
            {
                // Check if there are entries that have more structure
                bool hasMultiLevelPaths = filePaths.Any(p => 
                    p.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Length > 1
                );
                
                if (hasMultiLevelPaths)
                {
                    return firstFolder + "/";
                }
            }
            
            return string.Empty;
        }
    }
}
