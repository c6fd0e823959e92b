/*
 * Holds the bindable state of the application: a ScormConfiguration whose language list starts
 * with one row, plus commands to add or remove rows, pick package zips and a logo, generate the
 * output zip and preview the landing page. Picking a package runs it through the manifest parser;
 * the first valid package fills the course-level settings, and later ones only reconcile the SCORM
 * version. PackageCount and ValidPackageCount are computed on every read, so their change
 * notifications are raised by hand whenever the list changes or a row's package properties change.
 * Generation is awaited with IsProcessing set, and that flag also gates the generate command.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;
using SCORM_Multi_Language_Wrapper.Models;
using SCORM_Multi_Language_Wrapper.Services;
using SCORM_Multi_Language_Wrapper.Helpers;

namespace SCORM_Multi_Language_Wrapper.ViewModels
{
    public class MainViewModel : INotifyPropertyChanged
    {
        private readonly PackageService _packageService;
        private readonly ManifestParserService _manifestParser;
        private int _selectedTabIndex;
        private bool _isProcessing;
        private string _statusMessage = "Ready";

        public MainViewModel()
        {
            _packageService = new PackageService();
            _manifestParser = new ManifestParserService();

            Configuration = new ScormConfiguration();
            
            // Add one default language and subscribe to changes
            var defaultLanguage = new LanguageSco { Language = "lang1", Label = string.Empty };
            // The row is subscribed here because the CollectionChanged handler is attached only
            // after this Add, so it would never see this first row.
            SubscribeToLanguageChanges(defaultLanguage);
            Configuration.Languages.Add(defaultLanguage);
            
            // Subscribe to language list changes to update computed properties
            Configuration.Languages.CollectionChanged += (s, e) =>
            {
                // Subscribe to new items
                if (e.NewItems != null)
                {
                    // Each new item is cast to LanguageSco, so any other object added to the list
                    // throws an InvalidCastException here.
                    foreach (LanguageSco lang in e.NewItems)
                    {
                        SubscribeToLanguageChanges(lang);
                    }
                }
                // These are raised on every add, remove, move or reset, because either count can
                // change whenever rows come or go.
                OnPropertyChanged(nameof(PackageCount));
                OnPropertyChanged(nameof(ValidPackageCount));
            };

            AddLanguageCommand = new RelayCommand(_ => AddLanguage());
            // CanRemoveLanguage reports false when only one row is left, so this command is
            // offered only while at least two rows exist.
            RemoveLanguageCommand = new RelayCommand(RemoveLanguage, CanRemoveLanguage);
            SelectPackageCommand = new RelayCommand(SelectPackage);
            SelectLogoCommand = new RelayCommand(_ => SelectLogo());
            // Generation needs at least one row with a package and no generation already running.
            GeneratePackageCommand = new RelayCommand(_ => GeneratePackage(), _ => CanGeneratePackage());
            PreviewLandingPageCommand = new RelayCommand(_ => PreviewLandingPage());
        }

        /// <summary>
        /// The handlers are attached to the Languages collection of the instance created in the
        /// constructor, and setting this property raises no change notification.
        /// </summary>
        public ScormConfiguration Configuration { get; set; }
        
        // Computed properties for XAML binding
        public int PackageCount => Configuration.Languages.Count(l => l.HasPackage);
        /// <summary>
        /// Example: three rows, two with packages of which one is valid, give PackageCount 2 and
        /// ValidPackageCount 1.
        /// </summary>
        public int ValidPackageCount => Configuration.Languages.Count(l => l.HasPackage && l.IsValid);
        
        public int SelectedTabIndex
        {
            get => _selectedTabIndex;
            set { _selectedTabIndex = value; OnPropertyChanged(nameof(SelectedTabIndex)); }
        }

        public string StatusMessage
        {
            get => _statusMessage;
            set { _statusMessage = value; OnPropertyChanged(nameof(StatusMessage)); }
        }

        public bool IsProcessing
        {
            get => _isProcessing;
            // CanGeneratePackage reads this flag, so setting it decides whether generation is
            // available.
            set { _isProcessing = value; OnPropertyChanged(nameof(IsProcessing)); }
        }

        public ICommand AddLanguageCommand { get; }
        public ICommand RemoveLanguageCommand { get; }
        public ICommand SelectPackageCommand { get; }
        public ICommand SelectLogoCommand { get; }
        public ICommand GeneratePackageCommand { get; }
        public ICommand PreviewLandingPageCommand { get; }
        
        /// <summary>
        /// Re-raises both counts when a row's path, validity or package flag changes; all other
        /// property changes on the row are ignored.
        /// </summary>
        private void SubscribeToLanguageChanges(LanguageSco language)
        {
            language.PropertyChanged += (s, e) =>
            {
                // Notify when package-related properties change
                if (e.PropertyName == nameof(LanguageSco.ZipFilePath) || 
                    e.PropertyName == nameof(LanguageSco.IsValid) ||
                    e.PropertyName == nameof(LanguageSco.HasPackage))
                {
                    OnPropertyChanged(nameof(PackageCount));
                    OnPropertyChanged(nameof(ValidPackageCount));
                }
            };
        }

        private void AddLanguage()
        {
            // The first lang{n} that no row uses yet.
            var number = 1;
            while (Configuration.Languages.Any(l => l.Language == $"lang{number}")) number++;
            // For example, with rows lang1 and lang3 the loop stops at 2, so the new row becomes
            // lang2, and a code freed by a removal is reused.
            var newLanguage = new LanguageSco 
            { 
                Language = $"lang{number}", 
                Label = string.Empty 
            };
            SubscribeToLanguageChanges(newLanguage);
            // Inserting also fires CollectionChanged, which refreshes both counts.
            Configuration.Languages.Insert(0, newLanguage); // Add at TOP
            StatusMessage = "New language added at the top. Enter the language details.";
        }

        private bool CanRemoveLanguage(object parameter)
        {
            return Configuration.Languages.Count > 1;
        }

        /// <summary>
        /// Does nothing unless the parameter is a LanguageSco; the status text shows the label,
        /// which is empty if it was never filled in.
        /// </summary>
        private void RemoveLanguage(object parameter)
        {
            if (parameter is LanguageSco language)
            {
                Configuration.Languages.Remove(language);
                OnPropertyChanged(nameof(PackageCount));
                OnPropertyChanged(nameof(ValidPackageCount));
                StatusMessage = $"Language '{language.Label}' removed.";
            }
        }

        /// <summary>
        /// The zip path is stored on the row before parsing, so it stays set even when validation
        /// fails, unless the user then answers No.
        /// </summary>
        private void SelectPackage(object parameter)
        {
            if (parameter is LanguageSco language)
            {
                var dialog = new OpenFileDialog
                {
                    Filter = "ZIP Files (*.zip)|*.zip",
                    Title = $"Select SCORM Package for {language.Label}"
                };

                if (dialog.ShowDialog() == true)
                {
                    language.ZipFilePath = dialog.FileName;

                    // Parse the package to auto-fill configuration
                    StatusMessage = $"Analyzing package for {language.Label}...";
                    // Parsing runs synchronously on the UI thread, so the window waits until the
                    // archive has been read, and the status text set just before may not appear
                    // until then.
                    var packageInfo = _manifestParser.ParsePackage(dialog.FileName);

                    if (packageInfo.IsValid)
                    {
                        // Update language-specific info
                        language.DetectedLaunchFile = packageInfo.LaunchFile;
                        language.DetectedCourseTitle = packageInfo.CourseTitle;
                        language.DetectedCourseId = packageInfo.CourseId;
                        language.IsValid = true;
                        language.ValidationStatus = "✓ Valid SCORM package";

                        // Update packages count
                        OnPropertyChanged(nameof(PackageCount));
                        OnPropertyChanged(nameof(ValidPackageCount));

                        StatusMessage = $"✓ Package analyzed: {packageInfo.CourseTitle}";

                        // Auto-fill course settings if this is the first package
                        var hasOtherPackages = Configuration.Languages
                            .Any(l => l.HasPackage && l != language);

                        // This row is left out of the check, so picking a new package for the only
                        // packaged row still counts as the first and overwrites the course
                        // settings again.
                        if (!hasOtherPackages)
                        {
                            // First package - auto-fill Course Settings
                            Configuration.CourseTitle = packageInfo.CourseTitle;
                            Configuration.CourseId = packageInfo.CourseId;
                            Configuration.ScoLaunchFile = packageInfo.LaunchFile;

                            // SCORM version: take the version detected in the manifest
                            if (!string.IsNullOrEmpty(packageInfo.ScormVersion))
                            {
                                // An empty detected version leaves the configured version as it
                                // was.
                                Configuration.ScormVersion = packageInfo.ScormVersion;
                            }

                            // SCORM Module Root Folder: Use sanitized course title
                            // Remove spaces and invalid characters, limit to 50 chars
                            var sanitized = packageInfo.CourseTitle
                                .Replace(" ", "_")
                                .Replace("-", "_")
                                .Replace(".", "_")
                                .Replace("/", "_")
                                .Replace("\\", "_");
                            
                            // Keep only alphanumeric and underscores
                            sanitized = new string(sanitized.Where(c => char.IsLetterOrDigit(c) || c == '_').ToArray());
                            
                            // Example: "Intro - Safety v2.0" becomes "Intro___Safety_v2_0".
                            // Unicode letters such as é survive the filter, a title made only of
                            // symbols ends up empty and falls back to "Course", and longer results
                            // are cut to 50 characters.
                            if (string.IsNullOrEmpty(sanitized))
                                Configuration.ScoRootFolder = "Course";
                            else
                                Configuration.ScoRootFolder = sanitized.Length > 50 ? sanitized.Substring(0, 50) : sanitized;
                        }
                        else if (!string.IsNullOrEmpty(packageInfo.ScormVersion))
                        {
                            // Not first package - check version consistency
                            if (packageInfo.ScormVersion == "2004" && Configuration.ScormVersion == "1.2")
                            {
                                // Later packages can only raise the version from 1.2 to 2004; a
                                // 1.2 package in a 2004 course only adds a warning, and any other
                                // value changes nothing.
                                Configuration.ScormVersion = "2004";
                                StatusMessage += " (SCORM version upgraded to 2004)";
                            }
                            else if (packageInfo.ScormVersion == "1.2" && Configuration.ScormVersion == "2004")
                            {
                                StatusMessage += " (Warning: Package is SCORM 1.2, but course is set to SCORM 2004)";
                            }
                        }
                    }
                    else
                    {
                        // Mark as invalid but still allow
                        language.IsValid = false;
                        language.ValidationStatus = $"✗ {packageInfo.ErrorMessage}";
                        // The detected values are cleared so that nothing from an earlier valid
                        // package on this row remains.
                        language.DetectedLaunchFile = string.Empty;
                        language.DetectedCourseTitle = string.Empty;
                        language.DetectedCourseId = string.Empty;

                        // Update counts
                        OnPropertyChanged(nameof(PackageCount));
                        OnPropertyChanged(nameof(ValidPackageCount));

                        StatusMessage = $"⚠ Package validation failed: {packageInfo.ErrorMessage}";
                        
                        // Ask user if they want to continue anyway
                        var result = MessageBox.Show(
                            $"The package could not be validated:\n\n{packageInfo.ErrorMessage}\n\nDo you want to use it anyway?",
                            "Package Validation Warning",
                            MessageBoxButton.YesNo,
                            MessageBoxImage.Warning);


                        // No clears only the path and the status text, and IsValid stays false;
                        // Yes keeps the unvalidated package on the row.
                        if (result == MessageBoxResult.No)
                        {
                            language.ZipFilePath = string.Empty;
                            language.ValidationStatus = string.Empty;
                            
                            // Update counts
                            OnPropertyChanged(nameof(PackageCount));
                            OnPropertyChanged(nameof(ValidPackageCount));
                            
                            StatusMessage = "Package selection cancelled.";
                        }
                    }
                }
            }
        }

        private void SelectLogo()
        {
            var dialog = new OpenFileDialog
            {
                Filter = "Image Files (*.png;*.jpg;*.jpeg;*.gif)|*.png;*.jpg;*.jpeg;*.gif",
                Title = "Select Logo Image"
            };

            if (dialog.ShowDialog() == true)
            {
                // Only the chosen path is stored here.
                Configuration.LandingPageSettings.LogoPath = dialog.FileName;
                StatusMessage = "Logo image selected.";
            }
        }

        private bool CanGeneratePackage()
        {
            return Configuration.Languages.Any(l => l.HasPackage) && !IsProcessing;
        }

        /// <summary>
        /// This is async void because it runs as a command handler: exceptions from the awaited
        /// generation are caught below, and finally resets IsProcessing so generation is offered
        /// again even after a failure.
        /// </summary>
        private async void GeneratePackage()
        {
            // The suggested file name is built from ScoRootFolder, for example
            // "Course_MultiLang.zip" when the title sanitized to nothing.
            var dialog = new SaveFileDialog
            {
                Filter = "ZIP Files (*.zip)|*.zip",
                FileName = $"{Configuration.ScoRootFolder}_MultiLang.zip",
                Title = "Save Multi-Language SCORM Package"
            };

            // Cancelling the dialog returns before IsProcessing is set, so no state changes.
            if (dialog.ShowDialog() != true) return;

            // This is set before the await, so CanGeneratePackage reports false while the package
            // is being written.
            IsProcessing = true;
            StatusMessage = "Generating SCORM package...";

            try
            {
                await _packageService.GeneratePackageAsync(Configuration, dialog.FileName);
                StatusMessage = "Package generated successfully!";
                
                MessageBox.Show(
                    "Multi-language SCORM package has been created successfully!",
                    "Success",
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                StatusMessage = $"Error: {ex.Message}";
                MessageBox.Show(
                    $"An error occurred while generating the package:\n\n{ex.Message}",
                    "Error",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
            finally
            {
                IsProcessing = false;
            }
        }

        private void PreviewLandingPage()
        {
            // Failures in building the HTML, writing the file or launching the browser all end up
            // in the catch below.
            try
            {
                // Generate preview HTML and save to temp folder
                var previewHtml = _packageService.GeneratePreviewHtml(Configuration);
                // The file name is fixed, so each preview overwrites the previous one.
                var tempPath = Path.Combine(Path.GetTempPath(), "scorm_preview.html");
                File.WriteAllText(tempPath, previewHtml);
                
                // Open in default browser
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                {
                    FileName = tempPath,
                    UseShellExecute = true
                });
                
                StatusMessage = "Preview opened in browser.";
            }
            catch (Exception ex)
            {
                StatusMessage = $"Preview error: {ex.Message}";
                MessageBox.Show(
                    $"Could not open preview:\n\n{ex.Message}",
                    "Error",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// CallerMemberName supplies the caller's name when none is given, but every call here
        /// passes nameof explicitly.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
