using System.Windows;
using System.Windows.Controls;

namespace TemplateOverlays
{
    /// <summary>
    /// Interaction logic for TestWindow.xaml
    /// </summary>
    public partial class TestWindow : Window
    {
        /// <summary>
        /// Only loads its XAML; the window has no logic of its own.
        /// </summary>
        public TestWindow()
        {
            InitializeComponent();
        }
    }
}
