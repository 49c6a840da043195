namespace CaldeLor.Vdat.Maui;

public partial class AppShell : Shell
{
	public AppShell()
	{
		InitializeComponent();
		Routing.RegisterRoute("Einstellungen", typeof(Einstellungen));
		Routing.RegisterRoute("Projektmenue", typeof(Projektmenue));
		Routing.RegisterRoute("EinAusgabe", typeof(EinAusgabe));
		Routing.RegisterRoute("TextfileEditor", typeof(TextfileEditor));

		#if WINDOWS
		HandlerChanged += Control_HandlerChanged;
		#endif
	}

#if WINDOWS
	private void Control_HandlerChanged(object sender, EventArgs e)
	{
		if (((IElement)sender)?.Handler?.PlatformView is Microsoft.UI.Xaml.Controls.Control control)
			control.SizeChanged += App_SizeChanged;
	}

	private void App_SizeChanged(object sender,
		Microsoft.UI.Xaml.SizeChangedEventArgs e)
	{
		CurrentPage.WidthRequest = e.NewSize.Width - App.InitialWindowBorder;
		CurrentPage.HeightRequest = e.NewSize.Height - App.InitialWindowBorder;
	}
#endif
}
