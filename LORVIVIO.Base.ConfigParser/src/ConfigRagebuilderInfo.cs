namespace LORVIVIO.Base.ConfigParser
{
	/// <summary>
	/// This class is designed to be a fairly dumb wrapper that just holds information about the ragebuilder settings that we set and expose
	/// from the config parser. There shouldn't be any logic in here, it should just be a wrapper to allow us to access the data.
	/// </summary>
	public class ConfigRagebuilderInfo
	{
		private string m_platform;
		private string m_executable;
		private string m_options;

		public string Platform
		{
			get
			{
				return m_platform;
			}
			set
			{
				m_platform = value;
			}
		}

		public string Executable
		{
			get
			{
				return m_executable;
			}
			set
			{
				m_executable = value;
			}
		}

		public string Options
		{
			get
			{
				return m_options;
			}
			set
			{
				m_options = value;
			}
		}

		public ConfigRagebuilderInfo()
		{
		}
	}
}
