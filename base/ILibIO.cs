namespace CaldeLor.Lib.Interfaces;

/// <summary>
/// Input and output of the program's logic; the GUI implements it.
/// </summary>
public interface ILibIO
{
    void ShowMessage(string msg);
    void ShowMessage(string msg, Exception ex);
    void FlashMessage(string msg);
    void ShowProtocol(string msg);
    void Print(string s);
    void PrintLine(string s);
    Task<string> InputAsync(string prompt, string defaultValue = "");
    Task<string> InputMLAsync(string prompt, string defaultValue = "");
    Task<bool> AscAsync(string prompt, string accept = "Ja", string cancel = "Nein");
}
