using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using LORVIVIO.Editor.UI.Data;

namespace LORVIVIO.Editor.UI.Controls
{
    /// <summary>
    /// Represents options for an enum type. Each enum value is exposed to the dialog as a
    /// <see cref="MessageDialogButton"/>; a value named Cancel enables the Cancel button instead.
    /// </summary>
    public sealed class EnumDialogResponseOptions<T> : IDialogResponseOptions where T : struct, Enum
    {
        /// <summary>
        /// Set only when some enum member converts to "Cancel"; that member becomes the Cancel
        /// button, not a typed option.
        /// </summary>
        private readonly bool _canCancel;
        /// <summary>
        /// Stays default(T) when no Cancel member exists, which CoerceResult then returns for
        /// unmatched results.
        /// </summary>
        private readonly T _cancelResult;

        public EnumDialogResponseOptions()
        {
            var converted = new List<TypedOption>();
            // Enum.GetValues yields values in numeric order, so buttons follow the enum's
            // underlying values, not declaration order; aliased values appear once per name.
            foreach (T option in Enum.GetValues(typeof(T)))
            {
                // Button text and the Cancel check both use the converted name, so the match is on
                // the split, case-insensitive form.
                string optionCamel = CamelCaseSplitConverter.Convert(option.ToString());
                if (string.Equals(optionCamel, "Cancel", StringComparison.OrdinalIgnoreCase))
                {
                    _canCancel = true;
                    _cancelResult = option;
                    // If several members convert to "Cancel", the last one seen wins as the cancel
                    // value.
                    continue;
                }

                converted.Add(new TypedOption(optionCamel, option));
            }

            this.Options = converted.ToArray();
        }

        /// <summary>
        /// Gets or sets the count down that exists before any the default response is fired.
        /// This value is ignored unless the result can also be cancelled.
        /// </summary>
        public TimeSpan CountDown { get; set; }

        /// <summary>
        /// Gets or sets the default option for the dialog.
        /// </summary>
        public T? Default { get; set; }

        MessageDialogButton IDialogResponseOptions.Default => GetResolvedDefault();

        MessageDialogButton[] IDialogResponseOptions.Options => GetResolvedOptions();

        private TypedOption[] Options { get; }

        /// <summary>
        /// If we found a matching option for the specified <see cref="MessageDialogResult"/>,
        /// returns it, otherwise returns the cancel value.
        /// </summary>
        internal T CoerceResult(MessageDialogResult dialogResult)
        {
            // Find the option whose button produced the specified result.
            for (int i = 0; i < Options.Length; i++)
            {
                if (Options[i].Result == dialogResult)
                    return Options[i].TypedResult;
            }

            // Returns the Cancel member for any unmatched result, or default(T) (the zero value)
            // if the enum has no Cancel member.
            return _cancelResult;
        }

        private MessageDialogButton GetResolvedDefault()
        {
            // Check to see whether the 'Default' value was one of our defined options.
            for (int i = 0; i < Options.Length; i++)
            {
                // A null Default never matches; a Default equal to the Cancel member matches no
                // option and falls through to the Cancel fallback below.
                if (Default.HasValue && EqualityComparer<T>.Default.Equals(Default.Value, Options[i].TypedResult))
                    return Options[i];
            }

            // If not, fall back to Cancel when cancelling is allowed and a count down is set.
            return _canCancel && CountDown > TimeSpan.Zero ? MessageDialogButton.Cancel : null;
        }

        /// <summary>
        /// Cancel is appended last only when the enum has a Cancel member; otherwise the private
        /// array is returned as is.
        /// </summary>
        private MessageDialogButton[] GetResolvedOptions()
        {
            // Check to see if we need to resolve anything.
            if (!_canCancel)
                return Options;

            // Otherwise, create a new array with a new slot for the Cancel button added.
            int length = Options.Length;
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
