namespace LORVIVIO.Base.ConfigParser
{
	/// <summary>
	/// This class is designed to be a fairly dumb wrapper that just holds information about the user settings that we set and expose
	/// from the config parser. There shouldn't be any logic in here, it should just be a wrapper to allow us to access the data.
	/// </summary>
	public class ConfigUserTypeInfo
	{
		private string m_name;
		private string m_friendlyName;
		private uint m_mask;
		private bool m_isPseudo;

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

		public string FriendlyName
		{
			get
			{
				return m_friendlyName;
			}
			set
			{
				m_friendlyName = value;
			}
		}

		public uint Mask
		{
			get
			{
				return m_mask;
			}
			set
			{
				m_mask = value;
			}
		}

		public bool IsPseudo
		{
			get
			{
				return m_isPseudo;
			}
			set
			{
				m_isPseudo = value;
			}
		}

		public ConfigUserTypeInfo()
		{
		}
	}
}
