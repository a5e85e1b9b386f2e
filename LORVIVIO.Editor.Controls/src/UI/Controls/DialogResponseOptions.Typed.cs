using System;
using System.Collections.Generic;
using System.Linq;

namespace LORVIVIO.Editor.UI.Controls
{
    /// <summary>
    /// Represents options for an arbitrary type. Each option is exposed to the dialog as a
    /// <see cref="MessageDialogButton"/> whose text is produced by the supplied name generator.
    /// </summary>
    public sealed class DialogResponseOptions<T> : IDialogResponseOptions where T : class
    {
        /// <summary>
        /// Option order is preserved, so buttons appear in the order the enumerable yields them;
        /// the name generator is called once per option, here and never again.
        /// </summary>
        public DialogResponseOptions(IEnumerable<T> options, Func<T, string> nameGenerator)
        {
            List<TypedOption> converted = new List<TypedOption>();
            foreach (T option in options)
                converted.Add(new TypedOption(nameGenerator(option), option));
            // Snapshot taken once; later changes to the source enumerable do not alter the
            // buttons.
            this.Options = converted.ToArray();
        }

        /// <summary>
        /// Whether the dialog is allowed to return a Cancel result or not.
        /// </summary>
        public bool CanCancel { get; set; }

        /// <summary>
        /// Gets or sets the count down that exists before any the default response is fired.
        /// This value is ignored unless the result can also be cancelled.
        /// </summary>
        public TimeSpan CountDown { get; set; }

        /// <summary>
        /// Gets or sets the default option for the dialog.
        /// </summary>
        public T Default { get; set; }

        /// <summary>
        /// Resolved on every read, so changes to Default, CanCancel or CountDown after construction
        /// are reflected.
        /// </summary>
        MessageDialogButton IDialogResponseOptions.Default => GetResolvedDefault();

        MessageDialogButton[] IDialogResponseOptions.Options => GetResolvedOptions();

        private TypedOption[] Options { get; }

        /// <summary>
        /// If we found a matching option for the specified <see cref="MessageDialogResult"/>,
        /// returns it, otherwise returns null.
        /// </summary>
        internal T CoerceResult(MessageDialogResult dialogResult)
        {
            // Find the option whose button produced the specified result.
            for (int i = 0; i < Options.Length; i++)
            {
                // Compares the button's Result, so the first matching option wins if two buttons
                // share a result.
                if (Options[i].Result == dialogResult)
                    return Options[i].TypedResult;
            }

            // Null is returned both for an unmatched result and for Cancel, since Cancel is not a
            // typed option.
            return null;
        }

        private MessageDialogButton GetResolvedDefault()
        {
            // Check to see whether the 'Default' value was one of our defined options.
            for (int i = 0; i < Options.Length; i++)
            {
                // Reference equality on the class type: an equal but distinct instance will not
                // match, and a null Default never matches an option unless an option itself is
                // null.
                if (Default == Options[i].TypedResult)
                    return Options[i];
            }

            // If not, fall back to Cancel when cancelling is allowed and a count down is set.
            return CanCancel && CountDown > TimeSpan.Zero ? MessageDialogButton.Cancel : null;
        }

        /// <summary>
        /// When cancelling is off, the private array itself is returned rather than a copy.
        /// </summary>
        private MessageDialogButton[] GetResolvedOptions()
        {
            // Check to see if we need to resolve anything.
            if (!CanCancel)
                return Options;

            // Otherwise, create a new array with a new slot for the Cancel button added.
            int length = Options.Length;
            // Cancel always goes in the last slot; with no options the result is just the Cancel
            // button.
            MessageDialogButton[] withCancel = new MessageDialogButton[length + 1];

            for (int i = 0; i < length; i++)
                withCancel[i] = Options[i];

            withCancel[length] = MessageDialogButton.Cancel;
            return withCancel;
        }

        private class TypedOption : MessageDialogButton
        {
            public TypedOption(string text, T result) : base(text)
            {
                TypedResult = result;
            }

            public T TypedResult
            {
                get;
                set;
            }
        }
    }
}
