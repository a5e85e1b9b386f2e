/*
 * Data holder for one map: its name, description, image and thumbnail sources, and minimum and
 * maximum bounds.
 */
using System;
using System.Windows;

namespace LORVIVIO.Configuration.Implementation
{

internal class 
Map :
    IMap
{
    #region Properties
    /// <summary>
    /// Internal setters mean only this assembly can fill these in.
    /// </summary>
    public String Description { get; internal set; }
    public String ImageSource { get; internal set; }
    public Point MaxBounds { get; internal set; }
    public Point MinBounds { get; internal set; }
    public String Name { get; internal set; }
    public String ThumbnailSource { get; internal set; }
    #endregion // Properties
}

} // LORVIVIO.Configuration.Implementation namespace
