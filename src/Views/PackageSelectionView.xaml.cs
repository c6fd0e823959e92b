/*
 * Code-behind for the package selection control, which only loads its markup.
 */
using System.Windows.Controls;

namespace SCORM_Multi_Language_Wrapper.Views
{
    public partial class PackageSelectionView : UserControl
    {
        public PackageSelectionView()
        {
            InitializeComponent();
        }
    }
}
