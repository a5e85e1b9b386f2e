using System;

namespace LORVIVIO.Editor.Controls.Themes
{
 /// <summary>
 /// Provides theme specific properties that we will want to bind to within our
 /// program.
 /// </summary>
 public static class ThemeProperties
 {
  #region Properties

  public static Object ShowBreakLine
  {
   // The property name is what markup passes to ThemePropertyExtension, and the returned string
   // becomes the resource key, so renaming either breaks existing lookups.
   get { return "RsProperty.ShowBreakLine"; }
  }

  #endregion Properties
 } // LORVIVIO.Editor.Controls.Themes.ThemeProperties
} // LORVIVIO.Editor.Controls.Themes
