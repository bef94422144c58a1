using System.Runtime.CompilerServices;

namespace OnboardMemoryManager
{
	/// <summary>
	/// Singleton to keep a record of the currently selected device to set in the control.
	/// </summary>
	public sealed class DevicePageSingleton
	{
		/// <summary>
		/// Created once in the static constructor, so every caller shares the same instance.
		/// </summary>
		private static readonly DevicePageSingleton _instance;

		public static DevicePageSingleton Instance
		{
			get { return (_instance); }
		}

		/// <summary>
		/// Not synchronized; concurrent writers race on the last value.
		/// </summary>
		public string CurrentSelection { get; set; }

		static DevicePageSingleton()
		{
			_instance = new DevicePageSingleton();
		}
	}
}
