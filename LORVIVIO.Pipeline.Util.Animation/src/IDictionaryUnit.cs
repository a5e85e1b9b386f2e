/*
 * Declares what a dictionary unit exposes: root namespace, dictionary name, main dictionary path,
 * included items and excluded aliases, with methods appending to the last two.
 */
using System.Collections.Generic;
using LORVIVIO.Base.Logging.Universal;

namespace LORVIVIO.Pipeline.Util.Animation
{
    public interface IDictionaryUnit
    {
        string Rootname { get; }
        string DictionaryName { get; }
        string MainDictionaryPath { get; }
        IEnumerable<DictionaryItem> Inclusions { get; }
        IEnumerable<string> Exclusions { get; }

        void AddInclusion(DictionaryItem dictionaryItem);
        void AddExclusion(string alias);
    } // IDictionaryUnit
} // LORVIVIO.Pipeline.Util.Animation
