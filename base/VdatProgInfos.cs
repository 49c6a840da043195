using System.Reflection;

namespace CaldeLor.Vdat.Base;

/// <summary>
/// Program title and the user it runs for; information only.
/// </summary>
public class VdatProgInfos
{
    public string Titel => $"VDAT {Assembly.GetExecutingAssembly().GetName().Version?.ToString(3)}";
    public string LizensiertFuer => $"Lizensiert für {Environment.UserName}";
}
