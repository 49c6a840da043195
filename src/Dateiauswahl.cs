/*
 * Page that shows only a centered "Dateiauswahl" label in a vertical stack.
 */
namespace CaldeLor.Vdat.Maui;
public class Dateiauswahl : ContentPage
{
	public Dateiauswahl()
	{
		Content = new VerticalStackLayout
		{
			Children = {
				new Label { 
					HorizontalOptions = LayoutOptions.Center, 
					VerticalOptions = LayoutOptions.Center,
					Text= "Dateiauswahl"
				}
			}
		};
	}
}
