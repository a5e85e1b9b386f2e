using System;
using System.Windows;

namespace LORVIVIO.Editor.Controls
{
    /// <summary>
    /// Dialog class for a bugstar quick entry window.
    /// </summary>
    public partial class RsBugstarEntryDialog : RsWindow
    {
        /// <summary>
        /// Optional product name being passed in.
        /// </summary>
        private readonly string _productName;

        /// <summary>
        /// Initializes a new instance of the <see cref="RsBugstarEntryDialog"/> class.
        /// </summary>
        /// <param name="productName">Product Name being passed in.</param>
        public RsBugstarEntryDialog(string productName)
        {
            this.InitializeComponent();

            this._productName = productName;

            // Null and empty product names are treated alike, matching the summary check below.
            if (string.IsNullOrEmpty(this._productName))
            {
                this.Title = "Bug Entry";
            }
            else
            {
                this.Title = "Bug Entry - " + productName;
            }
        }

        /// <summary>
        /// Gets the summary string typed into the summary text box.
        /// </summary>
        public string Summary { get; private set; }

        /// <summary>
        /// Gets the description string constructed from the other text boxes.
        /// </summary>
        public string Description { get; private set; }

        /// <summary>
        /// Called when the create bug button is pressed.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Event arguments.</param>
        private void OnCreateBugPressed(object sender, RoutedEventArgs e)
        {
            // Product prefix is applied only here, so a product name of "Tools" and summary
            // "Crash" gives "Tools - Crash"; a null or empty product name leaves the typed summary
            // unchanged.
            if (string.IsNullOrEmpty(this._productName))
            {
                this.Summary = this.SummaryText.Text;
            }
            else
            {
                this.Summary = this._productName + " - " + this.SummaryText.Text;
            }

            // The description always has all four sections in this order, each followed by a blank
            // line, even when a box is empty. With empty boxes only the fixed headings and line
            // breaks remain, so callers cannot test it for emptiness.
            this.Description = this.BeforeBugOccurred.Text + Environment.NewLine + Environment.NewLine +
                "Repro Steps:" + Environment.NewLine + ReproSteps.Text + Environment.NewLine + Environment.NewLine +
                "Actual Result:" + Environment.NewLine + this.ActualResult.Text + Environment.NewLine + Environment.NewLine +
                "Expected Result:" + Environment.NewLine + this.ExpectedResult.Text + Environment.NewLine + Environment.NewLine;

            // Setting DialogResult is what makes ShowDialog return true; Summary and Description
            // stay null if the window is closed any other way.
            this.DialogResult = true;

            this.Close();
        }
    }
}
