namespace LORVIVIO.Base.ConfigParser
{
	/// <summary>
	/// This class is designed to be a fairly dumb wrapper that just holds information about the target settings that we set and expose
	/// from the config parser. There shouldn't be any logic in here, it should just be a wrapper to allow us to access the data.
	/// </summary>
	public class ConfigTargetInfo
	{
		private string m_name;
		private string m_directory;
		private bool m_enabled;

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

		public string Directory
		{
			get
			{
				return m_directory;
			}
			set
			{
				m_directory = value;
			}
		}

		public bool Enabled
		{
			get
			{
				return m_enabled;
			}
			set
			{
				m_enabled = value;
			}
		}

		public ConfigTargetInfo()
		{
		}
	}
}
