using System.Windows;

namespace SCORM_Multi_Language_Wrapper
{
    public partial class App : Application
    {
    }
}
