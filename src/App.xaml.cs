/*
 * Starts the app and opens its window at the fixed starting size, with the shell as content.
 */
using Microsoft.Maui.Controls.Xaml;

namespace CaldeLor.Vdat.Maui;

public partial class App : Application
{
    public const int InitialWindowWidth = 850;
    public const int InitialWindowHeight = 650;
    /// <summary>
    /// On Windows, the shell subtracts this from each new window width and height to size the
    /// current page.
    /// </summary>
    public const int InitialWindowBorder = 50;
    
    public App()
    {
        InitializeComponent();
    }

    protected override Window CreateWindow(IActivationState activationState)
    {
        return new Window(new AppShell())
        {
            Width = InitialWindowWidth,
            Height = InitialWindowHeight
        };
	} 
}
