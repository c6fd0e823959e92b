/*
 * Code-behind for the landing page designer control, which only loads its markup.
 */
using System.Windows.Controls;

namespace SCORM_Multi_Language_Wrapper.Views
{
    public partial class LandingPageDesignerView : UserControl
    {
        public LandingPageDesignerView()
        {
            InitializeComponent();
        }
    }
}
