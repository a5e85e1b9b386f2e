/*
 * Maps build paths and enum metadata onto GameBuildType values by matching member names inside a
 * path and by reading a per-member live-edit attribute.
 */
using System;
using System.Collections.Generic;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Platform.Attributes;

namespace LORVIVIO.Platform
{
	public static class GameBuildTypeUtils
	{
		/// <summary>
		/// Parses build configuration from filepath
		/// </summary>
		public static bool TryParseFromFilepath(String path, out GameBuildType config)
		{
			// Case-insensitive substring test in Enum.GetValues order, so the first member whose
			// name appears anywhere in the path wins.
			foreach (GameBuildType item in Enum.GetValues(typeof(GameBuildType)))
			{
				if (path.ToLower().Contains(item.ToString().ToLower()))
				{
					config = item;
					return true;
				}
			}

			// Beta fills the out value only to satisfy the contract; callers must check the false
			// return.
			config = GameBuildType.Beta;
			return false;
		}

		public static IList<GameBuildType> GetLiveEditCapable()
		{
			IList<GameBuildType> buildConfigs = new List<GameBuildType>();
			foreach (GameBuildType buildConfig in Enum.GetValues(typeof(GameBuildType)))
			{
				CanLiveEditAttribute canLiveEdit = buildConfig.GetAttributeOfType<CanLiveEditAttribute>();
				if (null != canLiveEdit && canLiveEdit.CanLiveEdit)
					buildConfigs.Add(buildConfig);
			}
			return (buildConfigs);
		}
	}

} // LORVIVIO.Platform namespace
