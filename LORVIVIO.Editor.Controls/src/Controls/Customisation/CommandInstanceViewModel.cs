using System;
using System.Collections.Generic;
using LORVIVIO.Base.Extensions;

namespace LORVIVIO.Editor.Controls.Customisation
{
    /// <summary>
    /// Defines a view model for a <see cref="CommandInstance"/> model item.
    /// </summary>
    internal class CommandInstanceViewModel : CommandViewModel
    {
        #region Fields
        /// <summary>
        /// The private list of available command styles.
        /// </summary>
        private static List<CustomCommandStyle> _commandStyles = CreateCommandStyles();

        /// <summary>
        /// The definition this command refers to.
        /// </summary>
        private CommandDefinition _definition;

        /// <summary>
        /// The command instance object this view model represents.
        /// </summary>
        private CommandInstance _instance;

        /// <summary>
        /// The private currently selected command style.
        /// </summary>
        private CustomCommandStyle _selectedCommandStyle;
        #endregion

        #region Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="CommandInstanceViewModel"/> class.
        /// </summary>
        public CommandInstanceViewModel(CommandInstance item, CommandContainerViewModel container)
            : base(item, container)
        {
            // Every setter below writes straight to this model item and first records the previous
            // value so the change can be reset.
            this._instance = item;
            CommandItemDisplayStyle state;
            state = this._instance.DisplayStyle;

            System.Windows.Input.ICommand command = this._instance.Command;
            this._definition = SolvitraCommandManager.GetDefinition(command);

            // Picks the shared style matching the model's display style. If none matches, the
            // selection stays null.
            foreach (CustomCommandStyle style in CommandStyles)
            {
                if (style.Style == state)
                {
                    this._selectedCommandStyle = style;
                    break;
                }
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets a value indicating whether multi-items are shown for this command instance.
        /// </summary>
        public Boolean AreMultiItemsShown
        {
            get { return this._instance.AreMultiItemsShown; }
            set
            {
                if (this._instance.AreMultiItemsShown == value)
                {
                    return;
                }

                // Boolean values are recorded as "True" or "False", which does not vary with
                // culture.
                String previous = this._instance.AreMultiItemsShown.ToString();
                this._instance.AreMultiItemsShown = value;
                this.RegisterModification(ModificationField.AreMultiItemsShown, previous);
            }
        }

        #region Customisation Availability Properties
        /// <summary>
        /// Gets a value indicating whether multi item properties can be edited for this command
        /// instance.
        /// </summary>
        public Boolean CanEditMultiItemProperties
        {
            get
            {
                // Multi-item settings and width apply only to combo and filter commands. Show
                // filter count applies only to filter commands.
                if (this._definition is ComboCommand)
                {
                    return true;
                }

                return this._definition is FilterCommand;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the 'show filter count' property can be edited for
        /// this command instance.
        /// </summary>
        public Boolean CanEditShowFilterCount
        {
            get
            {
                return this._definition is FilterCommand;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the 'text' property can be edited for this command
        /// instance.
        /// </summary>
        public Boolean CanEditText
        {
            get
            {
                // Combo commands are the only kind whose text cannot be edited.
                return this._definition is ComboCommand ? false : true;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the 'width' property can be edited for this command
        /// instance.
        /// </summary>
        public Boolean CanEditWidth
        {
            get
            {
                if (this._definition is ComboCommand)
                {
                    return true;
                }

                return this._definition is FilterCommand;
            }
        }
        #endregion

        /// <summary>
        /// Gets or sets a value indicating whether each multi item causes a new group to start
        /// in the parent control.
        /// </summary>
        public Boolean EachItemStartsGroup
        {
            get { return this._instance.EachItemStartsGroup; }
            set
            {
                if (this._instance.EachItemStartsGroup == value)
                {
                    return;
                }

                String previous = this._instance.EachItemStartsGroup.ToString();
                this._instance.EachItemStartsGroup = value;
                this.RegisterModification(ModificationField.EachItemStartsGroup, previous);
            }
        }

        /// <summary>
        /// Gets the presentation styles this command instance supports.
        /// </summary>
        public List<CustomCommandStyle> CommandStyles
        {
            get { return _commandStyles; }
        }

        /// <summary>
        /// Gets or sets the presentation style this command instance currently uses.
        /// </summary>
        public CustomCommandStyle SelectedCommandStyle
        {
            get { return this._selectedCommandStyle; }
            set
            {
                // A change is recorded only when the selected style actually changed.
                if (this.SetProperty(ref this._selectedCommandStyle, value, "SelectedCommandStyle"))
                {
                    CommandInstance instance = this._instance;
                    if (instance == null)
                    {
                        return;
                    }

                    // Nothing is recorded when the model already uses this style.
                    if (instance.DisplayStyle == value.Style)
                    {
                        return;
                    }

                    String previous = instance.DisplayStyle.ToString();
                    instance.DisplayStyle = value.Style;
                    this.RegisterModification(ModificationField.DisplayStyle, previous);
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the count decorator is displayed next to
        /// this command bar items in filter combo contol lists.
        /// </summary>
        public Boolean ShowFilterCount
        {
            get { return this._instance.ShowFilterCount; }
            set
            {
                if (this._instance.ShowFilterCount == value)
                {
                    return;
                }

                String previous = this._instance.ShowFilterCount.ToString();
                this._instance.ShowFilterCount = value;
                this.RegisterModification(ModificationField.ShowFilterCount, previous);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the command instance causes a new group to
        /// start in the parent control.
        /// </summary>
        public Boolean StartsGroup
        {
            get { return this._instance.StartsGroup; }
            set
            {
                if (this._instance.StartsGroup == value)
                {
                    return;
                }

                String previous = this._instance.StartsGroup.ToString();
                this._instance.StartsGroup = value;
                this.RegisterModification(ModificationField.StartsGroup, previous);
            }
        }

        /// <summary>
        /// Gets or sets the width of the command instance; will only work for instance that
        /// handle changing the width programmatically.
        /// </summary>
        public Int32 Width
        {
            get { return this._instance.Width; }
            set
            {
                if (this._instance.Width == value)
                {
                    return;
                }

                // Width is recorded in culture-invariant form, like the priority values.
                String previous = this._instance.Width.ToStringInvariant();
                this._instance.Width = value;
                this.RegisterModification(ModificationField.Width, previous);
            }
        }
        #endregion

        #region Helper Methods
        /// <summary>
        /// Creates the command style list that can be used by the editor.
        /// </summary>
        private static List<CustomCommandStyle> CreateCommandStyles()
        {
            List<CustomCommandStyle> styles = new List<CustomCommandStyle>();
            // One style per enum member, in the order Enum.GetValues returns them, which is by
            // underlying value.
            foreach (CommandItemDisplayStyle style in Enum.GetValues(typeof(CommandItemDisplayStyle)))
            {
                styles.Add(new CustomCommandStyle(style));
            }

            return styles;
        }
        #endregion
    } // LORVIVIO.Editor.Controls.Customisation.CommandInstanceViewModel {Class}
} // LORVIVIO.Editor.Controls.Customisation {Namespace}
