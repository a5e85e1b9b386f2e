using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using LORVIVIO.Editor.Controls.Themes;

namespace LORVIVIO.Editor.Controls.Extensions
{
 /// <summary>
 /// Provides theme specific properties that we will want to bind to within our
 /// program. This class provides a faster way to access resources within themes.
 /// </summary>
 public class ThemePropertyExtension : DynamicResourceExtension
 {
  #region Fields

  /// <summary>
  /// A private cache of resource keys so that the overhead of reflecting each time
  /// the extension is constructed is eliminated.
  /// </summary>
  private static Dictionary<string, Object> _resourceKeys = GetResourceKeys();

  #endregion Fields

  #region Constructors

  /// <summary>
  /// Initialises a new instance of the <see cref="ThemePropertyExtension"/> class.
  /// </summary>
  public ThemePropertyExtension()
   : base()
  {
  }

  /// <summary>
  /// Initialises a new instance of the <see cref="ThemePropertyExtension"/> class.
  /// </summary>
  /// <param name="resourceKey">
  /// The name of the resource key to use.
  /// </param>
  public ThemePropertyExtension(String resourceKey)
  {
   Object key;
   // Keys must match a property name of ThemeProperties exactly, since lookup is case-sensitive; a
   // null key throws ArgumentNullException rather than asserting.
   bool result = _resourceKeys.TryGetValue(resourceKey, out key);
   if (result)
   {
    // Unmatched names leave ResourceKey unset, so the dynamic resource resolves nothing.
    ResourceKey = key;
   }
   else if (!DesignerProperties.GetIsInDesignMode(new DependencyObject()))
   {
    // The assert is skipped in the designer so unknown names there do not interrupt editing.
    Debug.Assert(result, "Specified key is unrecognised as a resource", "{0}", resourceKey);
   }
  }

  #endregion Constructors

  #region Methods

  /// <summary>
  /// Gets the string based resource lookup table. This is done using reflection once.
  /// </summary>
  /// <returns>
  /// A dictionary of string keys and resource objects that represent the keys.
  /// </returns>
  private static Dictionary<String, Object> GetResourceKeys()
  {
   Dictionary<String, Object> result = new Dictionary<String, Object>();
   // Only public properties are returned, and GetValue(null) assumes each one is static.
   PropertyInfo[] props = typeof(ThemeProperties).GetProperties();
   foreach (PropertyInfo info in props)
   {
    object prop = info.GetValue(null);
    Debug.Assert(prop != null, "Invalid theme resource value.");
    if (prop != null)
    {
     // Property names are unique within the type, so Add cannot meet a duplicate key.
     result.Add(info.Name, prop);
    }
   }

   return result;
  }

  #endregion Methods
 } // LORVIVIO.Editor.Controls.Extensions.ThemePropertyExtension
} // LORVIVIO.Editor.Controls.Extensions
