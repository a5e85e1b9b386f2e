using System;
using System.Diagnostics;
using System.Reflection;

using LORVIVIO.SourceControl.Perforce.Attributes;

namespace LORVIVIO.SourceControl.Perforce
{
    /// <summary>
    /// Perforce file type.
    /// </summary>
    public class FileType
    {
        #region Properties
        public FileCoreType Core { get; private set; }
        public FileModifier Modifiers { get; private set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Constructor; from string.
        /// </summary>
        /// <param name="filetype">Perforce-like file type string.</param>
        public FileType(String filetype)
        {
            Core = FileTypeUtils.FileCoreTypeFromString(filetype);
            Modifiers = FileTypeUtils.FileModifiersFromString(filetype);
        }

        /// <summary>
        /// Constructor; for a core type with optional modifiers.
        /// </summary>
        /// <param name="core">File core type (see FileCoreType).</param>
        /// <param name="modifiers">File modifiers (see FileModifier).</param>
        public FileType(FileCoreType core, FileModifier modifiers = FileModifier.None)
        {
            Core = core;
            Modifiers = modifiers;
        }
        #endregion // Constructor(s)
    }

    /// <summary>
    /// FileType class utility methods.
    /// </summary>
    public static class FileTypeUtils
    {
        private static char FILETYPE_SEPARATOR = '+';

        #region Public Methods
        public static FileCoreType FileCoreTypeFromString(String filetype)
        {
            // Empty pieces are dropped, so "+x" gives "x" as the base; an empty or all-"+" string
            // gives Unknown, and a null string throws.
            String[] filetypes = filetype.Split(new char[] { FILETYPE_SEPARATOR }, 
                StringSplitOptions.RemoveEmptyEntries);
            if (0 == filetypes.Length)
            {
                return (FileCoreType.Unknown);
            }
            else
            {
                // A base name without a matching constant falls back to Unknown instead of
                // throwing.
                FileCoreType fcoretype = PerforceConstantAttribute.GetEnumValueFromString<FileCoreType>(
                    filetypes[0], FileCoreType.Unknown);
                return (fcoretype);
            }
        }

        public static FileModifier FileModifiersFromString(String filetype)
        {
            // A type with no "+" has no modifiers, so enum reflection is skipped entirely.
            if (-1 == filetype.IndexOf(FILETYPE_SEPARATOR))
                return (FileModifier.None);

            FileModifier[] fmodifiers = (FileModifier[])Enum.GetValues(typeof(FileModifier));
            FileModifier modifiers = FileModifier.None;

            String[] filetypes = filetype.Split(new char[] { FILETYPE_SEPARATOR }, 
                StringSplitOptions.RemoveEmptyEntries);
            if (0 == filetypes.Length)
                return (FileModifier.None);

            Debug.Assert(filetypes.Length <= 2);
            Debug.Assert(filetypes.Length > 0);
            // Only the last "+" piece is searched, so "text+k" yields "k"; with no modifier part,
            // as in "text+", the base type "text" itself becomes the search string.
            String remainingModifiers = filetypes[filetypes.Length-1];

            // Check each file modifier string; assuming they are
            // documented in some kind of order as there are letter
            // order dependencies.
            foreach (FileModifier fmodifier in fmodifiers)
            {
                FieldInfo fieldInfo = typeof(FileModifier).GetField(fmodifier.ToString());
                // Enum members without a PerforceConstant, such as None, cannot be matched and are
                // skipped.
                PerforceConstantAttribute[] constantArray = (PerforceConstantAttribute[])fieldInfo.GetCustomAttributes(typeof(PerforceConstantAttribute), false);
                if (0 == constantArray.Length)
                    continue;

                // The count was checked just above, so the empty fallback is never taken here.
                String modifierConstant = constantArray.Length > 0 ? constantArray[0].Constant : "";
                
                if (remainingModifiers.Contains(modifierConstant))
                {
                    // We have a file modifier.
                    modifiers |= fmodifier;
                    // We then update our remaining modifiers string so that we have
                    // a reduced search space going forward.
                    remainingModifiers = remainingModifiers.Remove(remainingModifiers.IndexOf(modifierConstant), modifierConstant.Length);
                }
            }
            return (modifiers);
        }
        #endregion // Public Methods
    }
} // LORVIVIO.SourceControl.Perforce namespace
