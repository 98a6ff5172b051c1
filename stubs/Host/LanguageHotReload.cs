// Stand-in for P.E.L.E language support's hot reload.
using System;

public sealed class LanguageHotReload
{
    public static LanguageHotReload Instance { get; } = new LanguageHotReload();

    public event Action OnAfterReload;

    /// <summary>Reloads the text as LanguageAPI's reload does, then raises OnAfterReload.</summary>
    public void Reload()
    {
        R2API.LanguageAPI.Reload();
        if (OnAfterReload != null) OnAfterReload();
    }
}
