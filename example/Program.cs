// The start: does the loader's and the game's part around the plug-in, and prints what the game
// would show for each token of the plug-in's two data files.
using System;
using BepInEx;
using BepInEx.Bootstrap;
using R2API;
using RoR2;
using Sandswept.Items.Reds;
using UnityEngine;

internal static class Program
{
    private static SandsweptLanguageIntegration plugin;

    private static void Main()
    {
        // Registering both GUIDs makes them appear installed to anything that looks them up in
        // Chainloader.PluginInfos.
        Chainloader.PluginInfos["torrenix.pele.language.support"] = new PluginInfo();
        Chainloader.PluginInfos["com.TeamSandswept.Sandswept"] = new PluginInfo();
        // The stub base constructor finds this entry by the plug-in's GUID, so Info.Location is
        // the path of the plug-in's own assembly.
        Chainloader.PluginInfos[SandsweptLanguageIntegration.GUID] = new PluginInfo { Location = typeof(SandsweptLanguageIntegration).Assembly.Location };
        new TornFeather();
        plugin = new SandsweptLanguageIntegration();
        // Awake, Update and OnDestroy are called by name through SendMessage, in place of the
        // engine's own calls.
        plugin.SendMessage("Awake");
        // The delegate is invoked directly, so this throws if nothing subscribed to it during
        // Awake.
        RoR2Application.onLoadFinished();
        // Three seconds at 60 frames each gives 180 Update calls.
        RunFrames(3f);
        Print("After loading");
        // The language files are reloaded first, and the next print comes only after a second of
        // frames.
        LanguageAPI.ReloadAllLanguageFiles();
        RunFrames(1f);
        Print("After reloading the language files");
        plugin.SendMessage("OnDestroy");
        Print("After OnDestroy");
    }

    private static void RunFrames(float seconds)
    {
        // Each frame moves unscaledTime on by 1/60, so 1f runs 60 frames and 3f runs 180.
        for (int frame = 0; frame < seconds * 60; frame++)
        {
            Time.unscaledTime += 1f / 60f;
            plugin.SendMessage("Update");
        }
    }

    private static void Print(string heading)
    {
        Console.WriteLine(heading + ":");
        // Two tokens in three languages give six lines under each heading.
        foreach (var token in new[] { "EQUIPMENT_SANDSWEPT_GALVANIC_CELL_SHIELD_DESCRIPTION", "ITEM_SANDSWEPT_TORN_FEATHER_DESCRIPTION" })
            foreach (var language in new[] { "th", "hi", "ar" })
                Console.WriteLine("  " + language + " " + token + ": " + Language.GetString(token, language));
    }
}
