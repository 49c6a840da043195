// Stand-in for the NuGet packages CommunityToolkit.Maui and CommunityToolkit.Maui.Markup, which the
// registry here does not serve: only the members that VDAT calls, each doing its work on the MAUI object.
using Microsoft.Maui.Controls;
using Microsoft.Maui.Hosting;

namespace CommunityToolkit.Maui
{
    public static class AppBuilderExtensions
    {
        /// <summary>
        /// Returns the builder unchanged, whereas the toolkit's method registers its handlers and
        /// services.
        /// </summary>
        public static MauiAppBuilder UseMauiCommunityToolkit(this MauiAppBuilder builder) => builder;
    }
}

namespace CommunityToolkit.Maui.Markup
{
    public static class AppBuilderExtensions
    {
        public static MauiAppBuilder UseMauiCommunityToolkitMarkup(this MauiAppBuilder builder) => builder;
    }

    public static class ObjectExtensions
    {
        public static T Invoke<T>(this T element, Action<T> action)
        {
            action(element);
            return element;
        }
    }

    public static class ViewExtensions
    {
        public static T CenterHorizontal<T>(this T view) where T : View
        {
            view.HorizontalOptions = LayoutOptions.Center;
            return view;
        }

        public static T Font<T>(this T label, string? family = null, double? size = null) where T : Label
        {
            if (family != null) label.FontFamily = family;
            if (size != null) label.FontSize = size.Value;
            return label;
        }

        public static T Padding<T>(this T button, double horizontal, double vertical) where T : Button
        {
            button.Padding = new Thickness(horizontal, vertical);
            return button;
        }
    }
}

namespace CommunityToolkit.Maui.Storage
{
    public record Folder(string Path, string Name);

    public record FolderPickerResult(Folder? Folder, Exception? Exception)
    {
        public bool IsSuccessful => Exception == null;
    }

    public class FolderPicker
    {
        public static FolderPicker Default { get; } = new();

        /// <summary>Asks the current page for a folder path; succeeds only when that folder exists.</summary>
        public async Task<FolderPickerResult> PickAsync(CancellationToken cancellationToken = default)
        {
            // Unlike the toolkit's FolderPicker, which opens the platform's folder dialog, this
            // stub asks the current page for a typed path and ignores the cancellation token.
            Page? page = Application.Current?.Windows.FirstOrDefault()?.Page;
            page = (page as Shell)?.CurrentPage ?? page;
            string? path = page == null ? null : await page.DisplayPromptAsync("Ordnerauswahl", "Ordner?");
            return Directory.Exists(path)
                ? new FolderPickerResult(new Folder(Path.GetFullPath(path), Path.GetFileName(path)), null)
                : new FolderPickerResult(null, new DirectoryNotFoundException(path));
        }
    }
}
