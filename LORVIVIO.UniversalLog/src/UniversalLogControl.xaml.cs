/*
 * Code-behind for a user control whose constructor only loads its XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace LORVIVIO.UniversalLog
{
    public partial class UniversalLogControl : UserControl
    {
        public UniversalLogControl()
        {
            this.InitializeComponent();
        }
    }
} // LORVIVIO.UniversalLog namespace
