using System;

namespace LORVIVIO.Model.Common.GameText
{
    /// <summary>
    /// A named section of game text entries.
    /// </summary>
    public interface IGameTextSection
    {
        String Name { get; }
        string GetText(String label, LORVIVIO.Platform.Platform platform);
        void AddText(String label, LORVIVIO.Platform.Platform? platform, String text);
    } // IGameTextSection

    /// <summary>
    /// A piece of game text, for every platform or for one.
    /// </summary>
    public interface IGameTextEntry
    {
        string Label { get; }
        string Text { get; }
        LORVIVIO.Platform.Platform? Platform { get; }
    } // IGameTextEntry
} // LORVIVIO.Model.Common.GameText namespace
