using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.ComponentModel;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Globalization;
using System.Resources;
using Licensing;
namespace FloatingLicense.WPF
{
	[LicenseProvider(typeof(LicenseKeyGenerator))]
	public class App : Application
	{
		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		public void SetStartupUri()
		{
			StartupUri = new Uri(Hashing.CryptoHelper.GetString(0), UriKind.Relative);
		}

		[DebuggerNonUserCode]
		[STAThread]
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		public static void Main()
		{
			LicenseManager.Validate(Type.GetTypeFromHandle(MetadataAccess.HandleResolver.GetTypeHandle(33554443)));
			App app = new App();
			app.SetStartupUri();
			app.Run();
		}

		public App()
		{
			Bootstrap.Startup.EnsureLoaded();
		}

		static App()
		{
			LicenseManager.Validate(Type.GetTypeFromHandle(MetadataAccess.HandleResolver.GetTypeHandle(33554443)));
		}
	}
}
namespace FloatingLicense.Windows
{
	public partial class MainWindow : Window
	{
		public MainWindow()
		{
			Bootstrap.Startup.EnsureLoaded();
			InitializeComponent();
			if (LicenseService.GetInstance().GetStatus() == LicenseState.Status.Valid)
			{
				lblStatus.Content = Hashing.CryptoHelper.GetString(34);
			}
			else
			{
				lblStatus.Content = LicenseService.GetInstance().GetStatus();
			}
		}
	}
}
namespace FloatingLicense.WPF.Properties
{
	[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
	[DebuggerNonUserCode]
	internal class Resources
	{
		private static ResourceManager resourceMan;

		private static CultureInfo resourceCulture;

		internal Resources()
		{
			Bootstrap.Startup.EnsureLoaded();
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		internal static ResourceManager CachedResourceManager
		{
			get
			{
				if (resourceMan == null)
				{
					ResourceManager resourceManager = new ResourceManager("FloatingLicense.WPF.Properties.Resources", Type.GetTypeFromHandle(MetadataAccess.HandleResolver.GetTypeHandle(33554444)).Assembly);
					resourceMan = resourceManager;
				}
				return resourceMan;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		internal static CultureInfo Culture
		{
			get
			{
				return resourceCulture;
			}
			set
			{
				resourceCulture = value;
			}
		}
	}
}
internal class ILLicenseModule
{
	public ILLicenseModule()
	{
		Bootstrap.Startup.EnsureLoaded();
	}
}
namespace FloatingLicense.WPF.Properties
{
	[GeneratedCode("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "11.0.0.0")]
	internal sealed class Settings : System.Configuration.ApplicationSettingsBase
	{
		private static Settings defaultInstance;

		public static Settings Default
		{
			get
			{
				return defaultInstance;
			}
		}

		public Settings()
		{
			Bootstrap.Startup.EnsureLoaded();
		}

		static Settings()
		{
			Bootstrap.Startup.EnsureLoaded();
			defaultInstance = (Settings)System.Configuration.ApplicationSettingsBase.Synchronized(new Settings());
		}
	}
}
