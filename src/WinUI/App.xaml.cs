using Microsoft.UI.Xaml;

namespace CaldeLor.Vdat.Maui.WinUI;

/// <summary>
/// Provides application-specific behavior to supplement the default Application class.
/// </summary>
public partial class App : MauiWinUIApplication
{
	/// <summary>
	/// Initializes the singleton application object.  This is the first line of authored code
	/// executed, and as such is the logical equivalent of main() or WinMain().
	/// </summary>
	public App()
	{
		this.InitializeComponent();
	}

	/// <summary>
	/// The MAUI app is built by the shared MauiProgram, not by platform code.
	/// </summary>
	protected override MauiApp CreateMauiApp() => MauiProgram.CreateMauiApp();
}
