using A5Model.Classes;
using System.Windows;
using System.Windows.Controls;

namespace Animator
{
    /// <summary>
    /// Interaction logic for Window1.xaml
    /// </summary>
    public partial class Window1 : Window
    {
        /// <summary>
        /// Builds the window from Window1.xaml; the XAML declares only an empty Grid named
        /// LayoutRoot.
        /// </summary>
        public Window1()
        {
            InitializeComponent();
        }

    }
}
