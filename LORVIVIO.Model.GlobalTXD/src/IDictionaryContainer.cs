using System;
using System.Linq;
using LORVIVIO.Base.Collections;
using LORVIVIO.Model.Common;
using LORVIVIO.Model.Asset;

namespace LORVIVIO.Model.GlobalTXD
{
    /// <summary>
    /// A node in the global dictionary tree that can hold both global and source dictionaries. The
    /// Add and Remove methods report success through their return value.
    /// </summary>
    public interface IDictionaryContainer
    {
        /// <summary>
        /// Property that states whether the caller can add a SourceTextureDictionary to itself
        /// </summary>
        bool CanAcceptSourceDictionaries { get; }
        
        /// <summary>
        /// Property that states whether the caller can add a GlobalTextureDictionary to itself
        /// </summary>
        bool CanAcceptGlobalDictionaries { get; }

        /// <summary>
        /// Name of the container
        /// </summary>
        String Name { get; }

        /// <summary>
        /// Parent container of the container
        /// </summary>
        IDictionaryContainer Parent { get; }

        /// <summary>
        /// Child global dictionaries keyed by name. The instance-count percentages use this
        /// collection's count as their divisor.
        /// </summary>
        ObservableDictionary<String, GlobalTextureDictionary> GlobalTextureDictionaries { get; }

        /// <summary>
        /// Source dictionaries held directly by this container. A texture's instance-count fraction
        /// divides by this collection's count.
        /// </summary>
        ObservableDictionary<String, SourceTextureDictionary> SourceTextureDictionaries { get; }

        /// <summary>
        /// Method to check if this dictionary contains a child dictionary by the name passed in
        /// </summary>
        /// <param name="name"></param>
        /// <param name="recursive">Flag saying whether to check all containers recursively</param>
        /// <returns></returns>
        bool ContainsTextureDictionary(String name, bool recursive);

        /// <summary>
        /// Adds a already created dictionary to this container
        /// </summary>
        /// <param name="dictionary"></param>
        bool AddExistingGlobalDictionary(GlobalTextureDictionary dictionary);

        /// <summary>
        /// Adds a new one containing the specified name to this container
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        bool AddNewGlobalDictionary(String name);

        /// <summary>
        /// Adds a dictionary that contains its own textures
        /// </summary>
        /// <param name="dictionary"></param>
        /// <returns></returns>
        bool AddNewSourceDictionary(TextureDictionary dictionary);

        /// <summary>
        /// Removes a dictionary by the name specified
        /// </summary>
        /// <param name="name"></param>
        bool RemoveGlobalTextureDictionary(String name);

        /// <summary>
        /// Removes a dictionary identical to the one passed in from this container
        /// </summary>
        /// <param name="dictionary"></param>
        bool RemoveGlobalTextureDictionary(GlobalTextureDictionary dictionary);

        /// <summary>
        /// Removes a dictionary identical to the one passed in from this container
        /// </summary>
        /// <param name="dictionary"></param>
        bool RemoveSourceTextureDictionary(SourceTextureDictionary dictionary);
    }
} // LORVIVIO.GlobalTXD
