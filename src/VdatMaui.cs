/*
 * A lazily created singleton that sends all the library's messages, prompts and output to one
 * ConsolePage. The constructor builds the page first, because GuiHelper receives this instance and
 * the title and licence lines written next go through ShowMessage to that page.
 */
using CaldeLor.Lib.Interfaces;
using CaldeLor.Vdat.Base;

namespace CaldeLor.Vdat.Maui;
public sealed class VdatMaui : ILibIO
{
    private static readonly Lazy<VdatMaui> lazy = new(() => new VdatMaui());
    public static VdatMaui Instance => lazy.Value;

    /// <summary>
    /// Builds the drive root from the platform separator, e.g. "C:\" on Windows.
    /// </summary>
    public static string DefaultRootDir => $"C:{Path.DirectorySeparatorChar}";
    private VdatMaui() : base()
    {
        ConsolePage = new ConsolePage();
        GuiHelper = new GuiHelper(this, DefaultRootDir);
        ShowMessage(GuiHelper.VdatProgInfos.Titel);
        ShowMessage(GuiHelper.VdatProgInfos.LizensiertFuer);
    }
    public GuiHelper GuiHelper { get; private init; }
    /// <summary>
    /// Replacing this page redirects every later message, prompt and print call to the new page.
    /// </summary>
    public ConsolePage ConsolePage { get; set; }
    public void ShowMessage(string msg)
    {
        ConsolePage.WriteLine(msg);
    }
    public void FlashMessage(string msg)
    {
        // Unlike ShowMessage, a null message is ignored instead of being passed to WriteLine.
        if (msg != null)
        {
            ConsolePage.WriteLine(msg);
        }
    }
    public void ShowMessage(string msg, Exception ex)
    {
        ShowMessage(msg + "\n" + ex.Message);
    }
    public void ShowProtocol(string msg)
    {
        ShowMessage(msg);
    }


    public async Task<string> InputAsync(string prompt, string defaultValue = "")
    {
        return (await ConsolePage.ReadInputWithDefault(prompt, defaultValue)).Trim();
    }


    public async Task<string> InputMLAsync(string prompt, string defaultValue = "")
    {
        prompt += " (\\n für neue Zeile)";
        // Newlines are shown as a literal backslash-n for single-line input and turned back
        // afterwards, e.g. default "a\nb" is shown as a\nb, and typed a\nb returns "a" and "b" on
        // two lines; trimming happens before that conversion.
        return (await ConsolePage.ReadInputWithDefault(prompt, defaultValue.Replace("\n", "\\n"))).Trim().Replace("\\n", "\n");
    }

    public async Task<bool> AscAsync(string prompt, string accept = "Ja", string cancel = "Nein")
    {
        return await ConsolePage.ReadAscAsync(prompt, accept, cancel);

    }

    public void Print(string s)
    {
        ConsolePage.Write(s);
    }
    public void PrintLine(string s)
    {
        ConsolePage.WriteLine(s);
    }

}
