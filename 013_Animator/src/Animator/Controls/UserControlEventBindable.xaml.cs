/*
 * Only loads the control's XAML layout and adds no behaviour of its own.
 */
using System.Windows.Controls;

namespace Animator.Controls
{
    /// <summary>
    /// Interaction logic for UserControlEventBindable.xaml
    /// </summary>
    public partial class UserControlEventBindable : UserControl
    {
        public UserControlEventBindable()
        {
            InitializeComponent();
        }
    }
}
