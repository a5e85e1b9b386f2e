/*
 * Holds an identifier together with a file path; the constructor sets both, neither is checked,
 * and both stay writable afterwards.
 */
using System;

namespace LORVIVIO.Statistics.Server.Services
{
    internal class StylesheetInfo
    {
        public String Identifier { get; set; }
        public String Filepath { get; set; }

        internal StylesheetInfo(String identifier, String filepath)
        {
            this.Identifier = identifier;
            this.Filepath = filepath;
        }
    }
    
} // LORVIVIO.Statistics.Server.Services
