using System.Windows.Controls;
using LORVIVIO.Base.Extensions;

namespace LORVIVIO.Editor.Controls.Customisation
{
    /// <summary>
    /// Interaction logic for CommandInstanceEditor.xaml
    /// </summary>
    internal partial class CommandInstanceEditor : UserControl
    {
        #region Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="CommandInstanceEditor"/> class.
        /// </summary>
        public CommandInstanceEditor()
        {
            // Only loads the XAML content; this class adds no editing logic of its own.
            this.InitializeComponent();
        }
        #endregion
    } // LORVIVIO.Editor.Controls.Customisation.CommandInstanceEditor {Class}
} // LORVIVIO.Editor.Controls.Customisation {Namespace}
