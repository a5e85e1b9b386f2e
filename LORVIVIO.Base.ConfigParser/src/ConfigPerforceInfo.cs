namespace LORVIVIO.Base.ConfigParser
{
	/// <summary>
	/// This class is designed to be a fairly dumb wrapper that just holds information about the perforce settings that we set and expose
	/// from the config parser. There shouldn't be any logic in here, it should just be a wrapper to allow us to access the data.
	/// </summary>
	public class ConfigPerforceInfo
	{
		private string m_name;
		private string m_workspace;
		private string m_username;
		private string m_server;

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

		public string Workspace
		{
			get
			{
				return m_workspace;
			}
			set
			{
				m_workspace = value;
			}
		}

		public string Username
		{
			get
			{
				return m_username;
			}
			set
			{
				m_username = value;
			}
		}

		public string Server
		{
			get
			{
				return m_server;
			}
			set
			{
				m_server = value;
			}
		}

		public ConfigPerforceInfo()
		{
		}
	}
}
