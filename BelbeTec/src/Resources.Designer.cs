namespace BelbeTec
{
	internal sealed class Resources
	{
		private System.Resources.ResourceManager _resourceManager = null;
		private Resources()
		{
			_resourceManager = new System.Resources.ResourceManager("BelbeTec.Resources", System.Reflection.Assembly.GetExecutingAssembly());
		}

		public static Resources Instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = new Resources();
				}
				return _instance;
			}
		}

		public string GetString(string id_)
		{
			return _resourceManager.GetString(id_);
		}

		private static Resources _instance = null;
	}
}
