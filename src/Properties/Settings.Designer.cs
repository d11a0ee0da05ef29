using System.CodeDom.Compiler;
using System.Configuration;
using System.Diagnostics;
using System.Runtime;
using System.Runtime.Versioning;

namespace SafeCP.Properties
{
	[GeneratedCode("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "15.9.0.0")]
	internal sealed class Settings : ApplicationSettingsBase
	{
		private static Settings defaultInstance = (Settings)Synchronized(new Settings());

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("True")]
		public bool UpgradeRequired
		{
			get
			{
				return (bool)this["UpgradeRequired"];
			}
			set
			{
				this["UpgradeRequired"] = value;
			}
		}

		[UserScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("")]
		public string PreviousDestinationFolder
		{
			get
			{
				return (string)this["PreviousDestinationFolder"];
			}
			set
			{
				this["PreviousDestinationFolder"] = value;
			}
		}

		public static Settings Default => defaultInstance;
	}
}
