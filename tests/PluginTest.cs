using System;
using System.IO;
using System.Text;
using BepInEx;
using BepInEx.Bootstrap;
using RoR2;
using Sandswept.Equipment;
using Sandswept.Items.Reds;
using UnityEngine;
using Xunit;

// The stand-ins keep their state in statics, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Joins the plug-in as the loader and the game do, reads its log from the console, and
/// destroys it after each test.
/// </summary>
public abstract class PluginTest : IDisposable
{
    protected const string Galvanic = "EQUIPMENT_SANDSWEPT_GALVANIC_CELL_SHIELD_DESCRIPTION";
    protected const string Feather = "ITEM_SANDSWEPT_TORN_FEATHER_DESCRIPTION";
    protected const string Shield = "Sandswept.Equipment.GalvanicCellShield|";
    protected readonly StringWriter log = new StringWriter();
    private readonly TextWriter console = Console.Out;
    private SandsweptLanguageIntegration plugin;

    static PluginTest() { new TornFeather(); }

    protected PluginTest() { Console.SetOut(log); }

    /// <summary>Registers the installed plug-ins, creates the plug-in, sends Awake and lets the game finish loading.</summary>
    protected void Start(bool pele, string location)
    {
        Chainloader.PluginInfos.Clear();
        if (pele) Chainloader.PluginInfos["torrenix.pele.language.support"] = new PluginInfo();
        Chainloader.PluginInfos[SandsweptLanguageIntegration.GUID] = new PluginInfo { Location = location };
        plugin = new SandsweptLanguageIntegration();
        plugin.SendMessage("Awake");
        if (RoR2Application.onLoadFinished != null) RoR2Application.onLoadFinished();
    }

    protected void Start() { Start(true, typeof(SandsweptLanguageIntegration).Assembly.Location); }

    /// <summary>Writes the two data files into a folder of the test's own and starts the plug-in there.</summary>
    protected void Start(string[] runtime, string[] feather)
    {
        string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(folder, "assets"));
        File.WriteAllLines(Path.Combine(folder, "assets", "sandswept-runtime.tsv"), runtime);
        File.WriteAllLines(Path.Combine(folder, "assets", "sandswept-feather.tsv"), feather);
        Start(true, Path.Combine(folder, "plugin.dll"));
    }

    protected static string Row(string token, string language, string template, params string[] more)
    {
        string row = token + "\t" + language + "\t" + Convert.ToBase64String(Encoding.UTF8.GetBytes(template));
        foreach (var cell in more) row += "\t" + cell;
        return row;
    }

    protected void Tick(float seconds)
    {
        Time.unscaledTime += seconds;
        plugin.SendMessage("Update");
    }

    protected void Destroy() { plugin.SendMessage("OnDestroy"); }

    protected static string Text(string token, string language) { return Language.GetString(token, language); }

    public void Dispose()
    {
        Destroy();
        LanguageHotReload.Instance.Reload();
        Console.SetOut(console);
        GalvanicCellShield.shieldFraction = 0.125f;
        GalvanicCellShield.durationSeconds = 6;
        TornFeather.featherKey = "F";
    }
}
