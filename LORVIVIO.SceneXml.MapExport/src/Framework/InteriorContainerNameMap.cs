namespace LORVIVIO.SceneXml.MapExport.Framework
{
	using LORVIVIO.Base.Logging;
	using LORVIVIO.Base.OS;

	/// <summary>
	/// Used for resolving high detail object names to the name of their containing interior.
	/// </summary>
	public abstract class InteriorContainerNameMap
	{
		/// <summary>
		/// Used for resolving high detail object names to the name of their containing interior.
		/// </summary>
		public abstract string GetContainerNameFromObject(TargetObjectDef objectDef);
	} // InteriorContainerNameMap
}
