/*
 * Tests the plug-in's life cycle through the PluginTest helpers: each test starts the plug-in,
 * advances time with Tick, then checks the token text and the captured log. They cover staying
 * inactive when started with false, hooking LanguageAPI.ReloadAllLanguageFiles with a Harmony
 * postfix only while the plug-in lives, rewriting descriptions from static fields once a second,
 * and what Destroy undoes and leaves. Each check follows the ticks it depends on, because text
 * only changes on a refresh.
 */
using System.Linq;
using HarmonyLib;
using R2API;
using RoR2;
using Sandswept.Equipment;
using Sandswept.Items.Reds;
using Xunit;

public sealed class JobTests : PluginTest
{
    /// <summary>
    /// Matches the postfix by its method name, so renaming InvalidateAfterReload makes every check
    /// report no patch.
    /// </summary>
    private static bool ReloadIsPatched()
    {
        var patches = Harmony.GetPatchInfo(AccessTools.Method(typeof(LanguageAPI), "ReloadAllLanguageFiles"));
        return patches != null && patches.Postfixes.Any(patch => patch.PatchMethod.Name == "InvalidateAfterReload");
    }

    [Fact]
    public void WithoutPeleItStaysInactive()
    {
        Start(false, typeof(SandsweptLanguageIntegration).Assembly.Location);
        Tick(1f);
        Assert.Contains("optional integration is inactive", log.ToString());
        Assert.False(ReloadIsPatched());
        // While inactive nothing is written, so the Thai text is still the bare token.
        Assert.Equal(Galvanic, Text(Galvanic, "th"));
    }

    [Fact]
    public void WithPeleItPatchesTheReloadUntilDestroyed()
    {
        Start();
        Assert.True(ReloadIsPatched());
        Destroy();
        Assert.False(ReloadIsPatched());
    }

    [Fact]
    public void LiveDescriptionsFollowTheFieldsOnceASecond()
    {
        Start();
        Tick(1f);
        // The default fraction shows as 12.5% and the duration as 6. Arabic gets Arabic-Indic
        // digits and the Arabic decimal separator.
        Assert.Contains("12.5% ", Text(Galvanic, "th"));
        Assert.Contains("6 ", Text(Galvanic, "hi"));
        Assert.Contains("١٢٫٥% ", Text(Galvanic, "ar"));
        Assert.Contains("٦ ", Text(Galvanic, "ar"));
        Assert.Contains("Galvanic Cell Shield: 12.5%.", log.ToString());
        GalvanicCellShield.shieldFraction = 0.25f;
        // Half a second after the change the old 12.5% remains. The new value appears only once a
        // full second has passed.
        Tick(0.5f);
        Assert.Contains("12.5% ", Text(Galvanic, "th"));
        Tick(0.5f);
        Assert.Contains("25% ", Text(Galvanic, "th"));
    }

    [Fact]
    public void FeatherOverlaysCarryTheGainsAndAChangedKeyReplacesThem()
    {
        Start();
        Tick(1f);
        // The feather text carries 25% with a gain of +12.5%, and the key name F is written into
        // it.
        Assert.Contains("25% (+12.5% ", Text(Feather, "th"));
        Assert.Contains(" F ", Text(Feather, "hi"));
        Assert.Contains("٢٥% (+١٢٫٥% ", Text(Feather, "ar"));
        // A changed key makes the next refresh replace the overlay, so G appears where F was.
        TornFeather.featherKey = "G";
        Tick(1f);
        Assert.Contains(" G ", Text(Feather, "th"));
        Destroy();
        Assert.Equal(Feather, Text(Feather, "th"));
    }

    [Fact]
    public void BothReloadsMakeTheNextTickWriteAgain()
    {
        Start();
        Tick(1f);
        LanguageAPI.ReloadAllLanguageFiles();
        // A reload puts the token back to its bare text until the next refresh writes it again.
        // The hot reload needs the same.
        Assert.Equal(Galvanic, Text(Galvanic, "th"));
        Tick(1f);
        Assert.Contains("12.5% ", Text(Galvanic, "th"));
        LanguageHotReload.Instance.Reload();
        Tick(1f);
        Assert.Contains("12.5% ", Text(Galvanic, "th"));
    }

    [Fact]
    public void DestroyRemovesOverlaysAndLeavesReloadsAndLoadingAlone()
    {
        Start();
        Tick(1f);
        Destroy();
        Assert.Equal(Feather, Text(Feather, "ar"));
        // Destroy unsubscribes from the load-finished callback, leaving it null.
        Assert.Null(RoR2Application.onLoadFinished);
        LanguageHotReload.Instance.Reload();
        Tick(1f);
        // After Destroy, neither a hot reload nor a further second of ticks writes anything.
        Assert.Equal(Galvanic, Text(Galvanic, "th"));
    }
}
