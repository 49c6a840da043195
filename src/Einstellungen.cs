/*
 * Builds a page that stacks a header with a title label and three buttons, then the editor with
 * scrollbars from ConsolePage, then a footer holding the inherited entry label and entry. The two
 * action buttons hand their work to VdatMaui.Instance.GuiHelper, and the third button is the
 * inherited _ZurueckButton. OnSizeAllocated gives the editor whatever height the header and footer
 * leave.
 */
using CommunityToolkit.Maui.Markup;

namespace CaldeLor.Vdat.Maui;

public class Einstellungen : ConsolePage
{
    /// <summary>
    /// Header and footer are kept as fields so OnSizeAllocated can subtract their measured heights.
    /// </summary>
    private readonly VerticalStackLayout _Header;
    private readonly VerticalStackLayout _Footer;

    public Einstellungen()
    {
        _Header = new VerticalStackLayout()
        {
            HorizontalOptions = LayoutOptions.Center,
            Spacing = 10,

            Children =
                {
                    new Label { Text = "Einstellungen", TextColor = Colors.Red, FontAttributes = FontAttributes.Bold }.CenterHorizontal().Font(size: 22),

                    new HorizontalStackLayout
                    {
                        HorizontalOptions = LayoutOptions.Center,
                        Spacing = 10,

                        Children =
                        {
                            new Button { Text = "Anzeigen" }
                            .Invoke(b => b.Clicked += OnButtonAnzeigen_Clicked)
                            .CenterHorizontal()
                            .Padding(5, 5),

                            new Button { Text = "Editieren" }
                            .Invoke(b => b.Clicked += OnButtonEditieren_ClickedAsync)
                            .CenterHorizontal()
                            .Padding(5, 5),

                            _ZurueckButton
                            .CenterHorizontal()
                            .Padding(5, 5)
                        }
                    }
                }
        };

        // VerticalOptions End places the footer at the bottom of its slot.
        _Footer = new VerticalStackLayout()
        {
            VerticalOptions = LayoutOptions.End,
            Children =
                {
                    _EntryLabel,
                    _Entry
                }
        };
        Content = new VerticalStackLayout
        {
            Spacing = 5,
            Children =
                {
                    _Header,
                    _EditorWithScrollbars,
                    _Footer
                }
        };
    }

    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);

        // The 10 matches the two 5-unit gaps between the three children of the Content stack. For
        // example, an 800-high page with a 120-high header and a 70-high footer gives 800 - 120 -
        // 70 - 10 = 600. The header and footer heights are read as they stand when this runs.
        _EditorWithScrollbars.HeightRequest = height - _Header.Height - _Footer.Height - 10;
        _EditorWithScrollbars.WidthRequest = width;
    }

    private void OnButtonAnzeigen_Clicked(object? sender, EventArgs e)
    {
        VdatMaui.Instance.GuiHelper.EinstellungenAnzeigen();
    }

    /// <summary>
    /// This is async void because it is an event handler, so no caller awaits it and exceptions
    /// surface on the UI context.
    /// </summary>
    private async void OnButtonEditieren_ClickedAsync(object? sender, EventArgs e)
    {
        await VdatMaui.Instance.GuiHelper.EinstellungenEditierenAsync();
    }
}
