using System;

namespace LORVIVIO.Model.Common.GameText
{
    /// <summary>
    /// The languages the game's text is written in; each names the folder of its text files.
    /// </summary>
    public enum Language
    {
        English,
        French,
        German,
        Italian,
        Spanish,
        Portuguese,
        Polish,
        Russian,
        Korean,
        Chinese,
        Japanese,
        Mexican,
    } // Language

    /// <summary>
    /// The game's text by language, section and label.
    /// </summary>
    public interface IGameTextCollection
    {
        string GetText(String label, Language language, LORVIVIO.Platform.Platform platform, String sectionName = null);
        bool TryGetText(String label, Language language, LORVIVIO.Platform.Platform platform, out String text);
        bool TryGetText(String label, Language language, LORVIVIO.Platform.Platform platform, String sectionName, out String text);
        bool LoadLanguage(Language language);
    } // IGameTextCollection
} // LORVIVIO.Model.Common.GameText namespace
