namespace LORVIVIO.Base.ConfigParser
{
	/// <summary>
	/// This class is designed to be a fairly dumb wrapper that just holds bugstar level info that we expose from the configuration
	/// system.
	/// </summary>
	public class BugstarLevelInfo
	{
		private string m_name;
		private uint m_bugstarId;

		public string Name
		{
			get
			{
				return m_name;
			}
			set
			{
				m_name = value;
			}
		}

		public uint BugstarId
		{
			get
			{
				return m_bugstarId;
			}
			set
			{
				m_bugstarId = value;
			}
		}

		public BugstarLevelInfo()
		{
		}
	}
}
