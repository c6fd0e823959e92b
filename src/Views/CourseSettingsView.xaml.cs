/*
 * Code-behind for the course settings control; the constructor only loads the markup, so its
 * behaviour comes from the XAML and its bindings.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using SCORM_Multi_Language_Wrapper.ViewModels;
using SCORM_Multi_Language_Wrapper.Models;

namespace SCORM_Multi_Language_Wrapper.Views
{
    public partial class CourseSettingsView : UserControl
    {
        public CourseSettingsView()
        {
            InitializeComponent();
        }
    }
}
