using System.Linq;
using HarmonyLib;
using R2API;
using Xunit;

public sealed class JobTests : PluginTest
{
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
}
