/*
 * Enums for the two halves of a file type string: the base type before the '+' and the modifiers
 * after it. Each member's PerforceConstant attribute gives the text it stands for.
 */
using System;
using LORVIVIO.SourceControl.Perforce.Attributes;

namespace LORVIVIO.SourceControl.Perforce
{

    /// <summary>
    /// Base (core) part of a Perforce file type, before the '+'.
    /// </summary>
    public enum FileCoreType
    {
        /// <summary>
        /// Unknown is the default zero value and has no constant text.
        /// </summary>
        Unknown,
        [PerforceConstant("text")]
        Text,
        [PerforceConstant("binary")]
        Binary,
        [PerforceConstant("symlink")]
        Symlink,
        [PerforceConstant("apple")]
        Apple,
        [PerforceConstant("resource")]
        Resource,
        [PerforceConstant("unicode")]
        Unicode,
        [PerforceConstant("utf16")]
        Utf16,
    }

    /// <summary>
    /// File type modifiers, after the '+'; checked in this order.
    /// </summary>
    [Flags]
    public enum FileModifier
    {
        /// <summary>
        /// Each modifier is one bit, so one value can hold several, for example Writable |
        /// Executable = 3. None has no constant.
        /// </summary>
        None = 0,
        [PerforceConstant("w")]
        Writable = 1 << 0,
        [PerforceConstant("x")]
        Executable = 1 << 1,
        /// <summary>
        /// 'ko' comes before 'k', so when modifiers are checked in declared order the two-letter
        /// text is met first.
        /// </summary>
        [PerforceConstant("ko")]
        OldKeywords = 1 << 2,
        [PerforceConstant("k")]
        Keywords = 1 << 3,
        [PerforceConstant("l")]
        ExclusiveOpen = 1 << 4,
        [PerforceConstant("C")]
        Compressed = 1 << 5,
        [PerforceConstant("D")]
        Delta = 1 << 6,
        [PerforceConstant("F")]
        Full = 1 << 7,
        [PerforceConstant("S")]
        HeadOnly = 1 << 8,
        [PerforceConstant("m")]
        ModTime = 1 << 9,
        [PerforceConstant("X")]
        Archive = 1 << 10,
    }

} // LORVIVIO.SourceControl.Perforce namespace
