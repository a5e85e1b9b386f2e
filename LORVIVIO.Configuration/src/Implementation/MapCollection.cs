/*
 * Keeps maps in a dictionary keyed by name. It is built once from a list, using each map's Name,
 * and can then be read, replaced or extended by name. Lookups either throw or report failure, and
 * enumeration yields the stored maps.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace LORVIVIO.Configuration.Implementation
{
/// <summary>
/// MapCollection object
/// </summary>
internal class
MapCollection :
    IMapCollection
{
    #region Fields
    private readonly IDictionary<String, IMap> _maps;
    #endregion // Fields
        
    #region Constructor
    public
    MapCollection(IList<IMap> maps)
    {
        if (null == maps)
             throw (new ArgumentNullException("maps"));

        // A duplicate or null Name in the list makes ToDictionary throw.
        _maps = maps.ToDictionary(item => item.Name);
    }
    #endregion // Constructor

    #region IMapCollection Implementation
    public IMap 
    this[String name] 
    { 
        get 
        {
            IMap map;
            // A missing name throws MapNotFoundException; TryGetMap is the lookup that does not
            // throw.
            if (!_maps.TryGetValue(name, out map))
                throw (new MapNotFoundException(name));

            return (map);
        }
        set
        {
            // Adds or overwrites the entry, and the key need not match value.Name.
            _maps[name] = value;
        }
    }

    public void 
    AddMap(String name, IMap map)
    {
        _maps.Add(name, map);
    }

    public IEnumerator<IMap> 
    GetEnumerator() 
    { 
        return (_maps.Values.GetEnumerator()); 
    }

    public bool 
    TryGetMap(String name, out IMap map)
    {
        return (_maps.TryGetValue(name, out map));
    }
    #endregion // IMapCollection Implementation

    #region IEnumerable Interface Methods
    IEnumerator 
    IEnumerable.GetEnumerator() 
    { 
        return (GetEnumerator()); 
    }
    #endregion // IEnumerable Interface Methods
}

} // LORVIVIO.Configuration.Implementation namespace
