/*
 * Loads images embedded in an assembly as frozen bitmaps and caches them by assembly name plus
 * resource path, so repeated requests return the same instance; the one-argument overload fills in
 * the calling assembly's name.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Reflection;
using System.Windows.Media.Imaging;
using LORVIVIO.TechArt.Utilities;

namespace LORVIVIO.TechArt.UI
{
	public static class AssemblyImage
	{
		private static readonly Dictionary<string, BitmapSource> _bitmapSourceDictionary = new Dictionary<string, BitmapSource>();

		public static BitmapSource Resolve(String resourcePath)
		{
			// The calling assembly is whoever invoked this overload, so a helper wrapping it would
			// resolve against the helper's assembly.
			return Resolve(Assembly.GetCallingAssembly().GetName().Name, resourcePath);
		}

		public static BitmapSource Resolve(String assemblyName, string resourcePath)
		{
			string key = assemblyName + "/" + resourcePath;
			if (_bitmapSourceDictionary.ContainsKey(key))
			{
				return _bitmapSourceDictionary[key];
			}

			Uri uriSource = PathUtilities.ResolveResourcePath(assemblyName, resourcePath);
			BitmapImage bitmapImage = new BitmapImage();
			try
			{
				bitmapImage.BeginInit();
				bitmapImage.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
				bitmapImage.UriSource = uriSource;
				bitmapImage.EndInit();
			}
			catch (Exception ex)
			{
				// Failed loads are not cached, so a later call retries.
				throw new FileLoadException("Failed to load image [" + uriSource.LocalPath + "]. Error [" + ex.Message + "]");
			}

			// Freezing makes the shared cached bitmap read-only and usable from any thread.
			bitmapImage.Freeze();
			_bitmapSourceDictionary[key] = bitmapImage;
			return _bitmapSourceDictionary[key];
		}

	}
}
