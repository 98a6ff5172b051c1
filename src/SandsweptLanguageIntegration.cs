/*
 * Rewrites Sandswept's Thai, Hindi and Arabic text so that it shows numbers read from the running
 * game. It only does this when the P.E.L.E language support plugin is loaded. Once the game has
 * finished loading, Update calls SandsweptDynamicText about once a second. That pass reads numeric
 * static fields from the Sandswept assembly by reflection and fills base64 templates from TSV
 * files in the plugin's assets folder. A cache of the last text sent for each language and token
 * keeps unchanged strings from being re-sent. Language reloads clear that cache, so the next pass
 * sends everything again.
 */
using BepInEx;
using BepInEx.Bootstrap;
using HarmonyLib;
using R2API;
using RoR2;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;

[BepInDependency("torrenix.pele.language.support", BepInDependency.DependencyFlags.SoftDependency)]
[BepInDependency("com.bepis.r2api.language", BepInDependency.DependencyFlags.HardDependency)]
[BepInDependency("com.TeamSandswept.Sandswept", BepInDependency.DependencyFlags.HardDependency)]
[BepInPlugin(GUID, NAME, VERSION)]
public sealed class SandsweptLanguageIntegration : BaseUnityPlugin
{
    public const string GUID = "torrenix.sandswept.languageintegration";
    public const string NAME = "Sandswept Language Pack integration";
    public const string VERSION = "1.0.0";
    private static SandsweptLanguageIntegration instance;
    private Harmony harmony;
    private SandsweptDynamicText dynamicText;
    private bool gameReady;
    private float nextCheck;

    private void Awake()
    {
        // When the soft dependency is absent, Awake returns before any LanguageHotReload code is
        // reached, and gameReady stays false forever.
        if (!Chainloader.PluginInfos.ContainsKey("torrenix.pele.language.support"))
        {
            Logger.LogInfo("P.E.L.E language support is not installed; optional integration is inactive.");
            return;
        }
        StartIntegration();
    }

    /// <summary>
    /// NoInlining keeps the LanguageHotReload references in a method of their own, so those types
    /// are resolved only if this method actually runs.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void StartIntegration()
    {
        instance = this;
        harmony = new Harmony(GUID + ".reload");
        // The Harmony postfix runs after every LanguageAPI.ReloadAllLanguageFiles call. Harmony
        // needs a static method here, so it reaches the live plugin through instance.
        harmony.Patch(AccessTools.Method(typeof(LanguageAPI), "ReloadAllLanguageFiles"), postfix: new HarmonyMethod(typeof(SandsweptLanguageIntegration), nameof(InvalidateAfterReload)));
        LanguageHotReload.Instance.OnAfterReload += OnHotReload;
        string assets = Path.Combine(Path.GetDirectoryName(Info.Location), "assets");
        dynamicText = new SandsweptDynamicText(
            Path.Combine(assets, "sandswept-runtime.tsv"),
            message => Logger.LogInfo(message),
            message => Logger.LogWarning(message));
        // Update does nothing until this event sets gameReady, so the Sandswept fields are only
        // read after the game has loaded.
        RoR2Application.onLoadFinished += OnGameLoaded;
    }

    private void OnGameLoaded() { gameReady = true; }

    /// <summary>
    /// instance is null when the integration was never started or has been stopped. In that case
    /// the postfix does nothing.
    /// </summary>
    public static void InvalidateAfterReload()
    {
        if (instance != null) instance.OnHotReload();
    }

    private void OnHotReload() { if (dynamicText != null) dynamicText.Invalidate(); }

    private void Update()
    {
        // Throttles to about once per second of unscaled time. For example, a pass at 10.3 s sets
        // the next check to 11.3 s.
        if (!gameReady || Time.unscaledTime < nextCheck) return;
        nextCheck = Time.unscaledTime + 1f;
        // dynamicText is non-null here because gameReady can only become true after
        // StartIntegration has subscribed OnGameLoaded. One shared try means a failure in Apply
        // also skips ApplyFeather for that tick.
        try { dynamicText.Apply(); dynamicText.ApplyFeather(); }
        catch (Exception exception) { Logger.LogWarning("Could not update Sandswept text: " + exception.Message); }
    }

    private void OnDestroy()
    {
        // instance is set only by StartIntegration, so a plugin that never started skips the
        // cleanup.
        if (instance != this) return;
        StopIntegration();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void StopIntegration()
    {
        RoR2Application.onLoadFinished -= OnGameLoaded;
        LanguageHotReload.Instance.OnAfterReload -= OnHotReload;
        if (harmony != null) harmony.UnpatchSelf();
        if (instance == this) instance = null;
        // The overlays are removed after unpatching, so no reload postfix runs during removal.
        if (dynamicText != null) dynamicText.RemoveFeatherOverlays();
    }
}

internal sealed class SandsweptDynamicText
{
    private readonly string path;
    private readonly Action<string> info;
    private readonly Action<string> warn;
    /// <summary>
    /// Keyed as "language:token", for example "th:ITEM_X_DESCRIPTION", and holds the last text
    /// sent. Apply and ApplyFeather share it. Invalidate empties it, which forces a full resend on
    /// the next pass.
    /// </summary>
    private readonly Dictionary<string, string> applied = new Dictionary<string, string>();
    /// <summary>
    /// Keeps each Torn Feather overlay so it can be removed before a replacement is added.
    /// Invalidate does not clear this dictionary.
    /// </summary>
    private readonly Dictionary<string, LanguageAPI.LanguageOverlay> featherOverlays = new Dictionary<string, LanguageAPI.LanguageOverlay>();

    internal SandsweptDynamicText(string path, Action<string> info, Action<string> warn)
    {
        this.path = path;
        this.info = info;
        this.warn = warn;
    }

    internal void Invalidate() { applied.Clear(); }

    internal void Apply()
    {
        if (!File.Exists(path)) return;
        // The Sandswept assembly is matched by name without regard to case. If it is not loaded,
        // nothing is applied.
        var assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => string.Equals(a.GetName().Name, "Sandswept", StringComparison.OrdinalIgnoreCase));
        if (assembly == null) return;
        var count = 0;
        // Fields are read once per token on each pass. Later rows for the same token reuse the
        // values read for its first row, even if their fourth cell differs.
        var values = new Dictionary<string, string[]>();
        // Each row holds token, language, base64 template and ';'-separated field specifications.
        foreach (var line in File.ReadLines(path, System.Text.Encoding.UTF8))
        {
            var cells = line.Split('\t');
            // Rows without exactly four tab-separated cells, such as blank lines, are skipped
            // silently.
            if (cells.Length != 4) continue;
            string token = cells[0];
            try
            {
                string[] fieldValues;
                if (!values.TryGetValue(token, out fieldValues))
                {
                    // If ReadField throws, nothing is stored for the token, so the next row with
                    // that token tries again. The catch below logs every failure.
                    fieldValues = cells[3].Split(';').Select(spec => ReadField(assembly, spec)).ToArray();
                    values.Add(token, fieldValues);
                }
                // A null means a float field scaled to NaN or Infinity, so that row is left
                // untouched.
                if (fieldValues.Any(value => value == null)) continue;
                string language = cells[1];
                // Fields are read before this filter, so rows for other languages still fill the
                // per-token cache.
                if (language != "th" && language != "hi" && language != "ar") continue;
                string template = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(cells[2]));
                object[] arguments = fieldValues.Select(delegate(string s) { return language == "ar" ? ArabicDigits(s) : s; }).ToArray();
                // Placeholder {n} in the template takes the value of the n-th field specification.
                string replacement = string.Format(CultureInfo.InvariantCulture, template, arguments);
                string appliedKey = language + ":" + token;
                string previous;
                // Skipping text that is already current avoids calling AddOrUpdateToken again
                // every second.
                if (applied.TryGetValue(appliedKey, out previous) && replacement == previous) continue;
                LanguageAPI.AddOrUpdateToken(token, replacement, language);
                applied[appliedKey] = replacement;
                // Only Thai rows are counted, so the logged total counts each token once rather
                // than once per language.
                if (language == "th") count++;
            }
            catch (Exception exception) { warn("Falha ao integrar " + token + ": " + exception.Message); }
        }
        // The summary is logged only on passes where at least one Thai token changed.
        if (count > 0)
        {
            info("Descrições do Sandswept integradas com valores do jogo: " + count + ".");
            string[] galvanicValues;
            // values also keeps arrays that contain nulls, so the first entry is checked.
            if (values.TryGetValue("EQUIPMENT_SANDSWEPT_GALVANIC_CELL_SHIELD_DESCRIPTION", out galvanicValues) && galvanicValues.Length > 0 && galvanicValues[0] != null)
                info("Galvanic Cell Shield: " + galvanicValues[0] + "%.");
        }
    }

    internal void ApplyFeather()
    {
        // The feather table sits beside the runtime table, in the same folder.
        string featherPath = Path.Combine(Path.GetDirectoryName(path), "sandswept-feather.tsv");
        if (!File.Exists(featherPath)) return;
        var assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => string.Equals(a.GetName().Name, "Sandswept", StringComparison.OrdinalIgnoreCase));
        if (assembly == null) return;
        try
        {
            var item = assembly.GetType("Sandswept.Items.Reds.TornFeather", false);
            // TornFeather's singleton is read from a public static "instance" property on its base
            // type. If it is missing or null, the pass ends quietly.
            var instanceProperty = item == null || item.BaseType == null ? null : item.BaseType.GetProperty("instance", BindingFlags.Public | BindingFlags.Static);
            var instance = instanceProperty == null ? null : instanceProperty.GetValue(null, null);
            if (instance == null) return;
            var replacements = item.GetProperty("LangReplacements", BindingFlags.Public | BindingFlags.Instance).GetValue(instance, null) as Dictionary<string, Func<string>>;
            Func<string> key;
            // The "%FEATHERKEY%" entry supplies the bound key's name. An empty name ends the pass.
            if (replacements == null || !replacements.TryGetValue("%FEATHERKEY%", out key)) return;
            string keyName = key();
            if (string.IsNullOrEmpty(keyName)) return;
            // A multiplier of 100 turns a fraction into a percentage, for example 0.5 becomes
            // "50".
            string baseGain = ReadField(assembly, "Sandswept.Items.Reds.TornFeather|baseMovementSpeedGain|100");
            string stackGain = ReadField(assembly, "Sandswept.Items.Reds.TornFeather|stackMovementSpeedGain|100");
            if (baseGain == null || stackGain == null) return;
            foreach (var line in File.ReadLines(featherPath, System.Text.Encoding.UTF8))
            {
                var cells = line.Split('\t');
                // Feather rows have three cells: token, language and base64 template.
                if (cells.Length != 3 || (cells[1] != "th" && cells[1] != "hi" && cells[1] != "ar")) continue;
                string template = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(cells[2]));
                object[] arguments = cells[1] == "ar" ? new object[] { ArabicDigits(baseGain), ArabicDigits(stackGain) } : new object[] { baseGain, stackGain };
                // {0} is the base gain and {1} the gain per stack. The key name is substituted
                // after formatting.
                string text = string.Format(CultureInfo.InvariantCulture, template, arguments).Replace("%FEATHERKEY%", keyName);
                string appliedKey = cells[1] + ":" + cells[0];
                string previous;
                if (applied.TryGetValue(appliedKey, out previous) && previous == text) continue;
                LanguageAPI.LanguageOverlay oldOverlay;
                // The previous overlay is removed first, so each language and token has at most
                // one live overlay.
                if (featherOverlays.TryGetValue(appliedKey, out oldOverlay)) oldOverlay.Remove();
                featherOverlays[appliedKey] = LanguageAPI.AddOverlay(cells[0], text, cells[1]);
                applied[appliedKey] = text;
                if (cells[1] == "th" && cells[0].EndsWith("_DESCRIPTION", StringComparison.Ordinal))
                    info("Torn Feather: " + baseGain + "% + " + stackGain + "% por acúmulo; tecla resolvida.");
            }
        }
        catch (Exception exception) { warn("Falha ao integrar Torn Feather: " + exception.Message); }
    }

    internal void RemoveFeatherOverlays()
    {
        foreach (var overlay in featherOverlays.Values) overlay.Remove();
        featherOverlays.Clear();
    }

    /// <summary>
    /// A specification reads "Type|field|multiplier". A float field of 0.5 with multiplier 100
    /// gives "50". An int field of 3 gives "3" with multiplier 1, and "7.5" with multiplier 2.5.
    /// Public and non-public static fields are both accepted.
    /// </summary>
    private static string ReadField(Assembly assembly, string specification)
    {
        var parts = specification.Split('|');
        // A malformed specification throws, and the callers' catch blocks turn that into a
        // warning.
        if (parts.Length != 3) throw new InvalidDataException("Campo da tradução incorreto.");
        var type = assembly.GetType(parts[0], false);
        var field = type == null ? null : type.GetField(parts[1], BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Public);
        if (field == null) throw new MissingFieldException(parts[0], parts[1]);
        object value = field.GetValue(null);
        float multiplier = float.Parse(parts[2], CultureInfo.InvariantCulture);
        if (value is float)
        {
            float converted = (float)value * multiplier;
            return float.IsNaN(converted) || float.IsInfinity(converted) ? null : converted.ToString("G", CultureInfo.InvariantCulture);
        }
        else if (value is int && multiplier == 1f) return ((int)value).ToString(CultureInfo.InvariantCulture);
        else if (value is int) return (((int)value) * multiplier).ToString("G", CultureInfo.InvariantCulture);
        // Fields that are neither float nor int throw instead of producing text.
        throw new InvalidDataException("Campo dinâmico sem tipo numérico compatível.");
    }


    private static string ArabicDigits(string number)
    {
        // Western digits become Arabic-Indic digits starting at U+0660, and '.' becomes the Arabic
        // decimal separator, so "12.5" becomes "١٢٫٥". Other characters are kept as they are.
        return new string(number.Select(delegate(char c) { return c >= '0' && c <= '9' ? (char)(0x0660 + c - '0') : (c == '.' ? '٫' : c); }).ToArray());
    }
}
