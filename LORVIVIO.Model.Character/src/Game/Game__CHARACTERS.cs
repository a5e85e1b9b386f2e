/*
 * Reads the ped model list from a branch's exported peds metadata file. The constructor starts
 * with an empty list and parses immediately. ParseCharacterMetadata looks for data\peds.pso.meta
 * under the branch export folder and keeps every structure tunable whose definition passes IsA
 * against CPedModelInfo::InitData. It then builds one GameCharacter from the Name and PropsName
 * string values of each kept tunable, lowercasing both. If the file does not exist, the list stays
 * empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using LORVIVIO.Configuration;
using LORVIVIO.Metadata.Model;
using LORVIVIO.Metadata.Data;
using LORVIVIO.Metadata.Parser;

namespace LORVIVIO.Model.Character.Game
{
    /// <summary>
    /// Holds one ped's lowercased name and props name. PropsName stays null when the metadata has
    /// no such field or gives the text "null".
    /// </summary>
    public class GameCharacter
    {
        private string _name;
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// Name of the character's props that he/she can use.
        /// </summary>
        private string _propsName;
        public string PropsName
        {
            get { return _propsName; }
            set { _propsName = value; }
        }
    }

    public class GameCharacters
    {
        #region Constants

        /// <summary>
        /// relative pathname to characters file.
        /// </summary>
        private static readonly string characterFilename = @"data\peds.pso.meta";

        #endregion Constants

        #region Contructors

        public GameCharacters(IBranch branch, StructureDictionary structures)
        {
            this._characters = new List<GameCharacter>();
            this.ParseCharacterMetadata(branch, structures);
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// An iterator, so callers can enumerate the list but never get the List itself to modify
        /// it.
        /// </summary>
        public IEnumerable<GameCharacter> Characters 
        { 
            get 
            {
                foreach (GameCharacter character in this._characters)
                    yield return character;
            }
        }
        private List<GameCharacter> _characters;

        #endregion Properties

        #region Private Methods

        private void ParseCharacterMetadata(IBranch branch, StructureDictionary structures)
        {
            string characterMetadataFilename = Path.Combine(branch.Export, characterFilename);
            if (File.Exists(characterMetadataFilename))
            {
                MetaFile metadata = new MetaFile(characterMetadataFilename, structures, branch);
                // The structure definition is looked up in the supplied dictionary and is used
                // only for the IsA test below.
                Structure pedData = structures["CPedModelInfo::InitData"];

                List<StructureTunable> pedTunables = new List<StructureTunable>();
                foreach (StructureTunable tunable in metadata.AllMembers.OfType<StructureTunable>())
                {
                    StructMember member = tunable.Definition as StructMember;
                    // Members with no struct definition are skipped instead of causing an error.
                    if ((member != null) && (member.Definition != null) && (member.Definition.IsA(pedData)))
                    {
                        pedTunables.Add(tunable);
                    }
                }

                // Replaces the empty list made in the constructor, with capacity preset to the
                // number of matches.
                _characters = new List<GameCharacter>(pedTunables.Count);
                foreach (StructureTunable tunable in pedTunables)
                {
                    GameCharacter character = new GameCharacter();
                    foreach (StringTunable stringTunable in tunable.Values.OfType<StringTunable>())
                    {
                        // Field names are matched without regard to case. If a field appears
                        // twice, the later value wins.
                        if (String.Compare(stringTunable.Name, "Name", true) == 0)
                            character.Name = stringTunable.Value.ToLower();
                        else if (String.Compare(stringTunable.Name, "PropsName", true) == 0)
                        {
                            // The literal "null", in any case, means the ped has no props, so
                            // PropsName is left unset.
                            if (stringTunable.Value.ToLower() != "null")
                                character.PropsName = stringTunable.Value.ToLower();
                        }
                    }
                    this._characters.Add(character);
                }
            }
        }

        #endregion Private Methods
    }

} // LORVIVIO.Model.Character.Game namespace
