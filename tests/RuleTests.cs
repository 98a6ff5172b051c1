/*
 * Tests how rows of the plug-in's two data files become token text. Rows in the first file need
 * four cells and rows in the second need three. Only th, hi and ar rows apply. Specs have the form
 * type|field|multiplier and are joined with semicolons; they fill {0}, {1} and so on in order, and
 * second-file rows also get the key name in place of %FEATHERKEY%. A bad row or value skips only
 * that row.
 */
using System;
using R2API;
using Sandswept.Equipment;
using Sandswept.Items.Reds;
using Xunit;

public sealed class RuleTests : PluginTest
{
    [Fact]
    public void RowsWithOtherCellCountsOrLanguagesAreSkipped()
    {
        // The 3-cell and 5-cell rows and the pt row are skipped, and only the hi row is written,
        // giving the default duration 6.
        Start(new[]
        {
            Row("T", "th", "3 cells"),
            Row("T", "th", "5 cells", Shield + "durationSeconds|1", "x"),
            Row("T", "pt", "{0}", Shield + "durationSeconds|1"),
            Row("T", "hi", "{0}", Shield + "durationSeconds|1")
        }, new[]
        {
            Row("F", "th", "{0} 4 cells", "x"),
            Row("F", "en", "{0}"),
            Row("F", "ar", "{0} %FEATHERKEY%")
        });
        Tick(1f);
        Assert.Equal("T", Text("T", "th"));
        Assert.Equal("T", Text("T", "pt"));
        Assert.Equal("6", Text("T", "hi"));
        Assert.Equal("F", Text("F", "th"));
        Assert.Equal("F", Text("F", "en"));
        // Only the ar row of the second file applies. Its {0} becomes 25 in Arabic-Indic digits,
        // and %FEATHERKEY% becomes the key F.
        Assert.Equal("٢٥ F", Text("F", "ar"));
    }

    [Fact]
    public void BadSpecsWarnWithTheTokenAndTheOtherRowsGoOn()
    {
        // In order, the bad specs have no multiplier, name an unknown field, name a text field,
        // and give a multiplier that is not a number.
        Start(new[]
        {
            Row("MALFORMED", "th", "{0}", "Sandswept.Equipment.GalvanicCellShield|durationSeconds"),
            Row("MISSING", "th", "{0}", Shield + "noSuchField|1"),
            Row("TEXT", "th", "{0}", "Sandswept.Items.Reds.TornFeather|featherKey|1"),
            Row("MULTIPLIER", "th", "{0}", Shield + "durationSeconds|x"),
            Row("GOOD", "th", "{0}", Shield + "durationSeconds|1")
        }, new string[0]);
        Tick(1f);
        foreach (var token in new[] { "MALFORMED", "MISSING", "TEXT", "MULTIPLIER" })
        {
            // Each bad row logs a warning naming its token and keeps the bare token text, while
            // GOOD is still written.
            Assert.Contains("[Warning:Sandswept Language Pack integration] Falha ao integrar " + token + ":", log.ToString());
            Assert.Equal(token, Text(token, "th"));
        }
        Assert.Equal("6", Text("GOOD", "th"));
    }

    [Fact]
    public void NumbersAreFormattedByTypeAndMultiplier()
    {
        Start(new[] { Row("N", "th", "{0} {1} {2}", Shield + "durationSeconds|1;" + Shield + "durationSeconds|0.5;" + Shield + "shieldFraction|100") }, new string[0]);
        // 16777217 is one past 2^24. The expected text shows it printed exactly with multiplier 1
        // and as 8388608 with multiplier 0.5.
        GalvanicCellShield.durationSeconds = 16777217;
        Tick(1f);
        Assert.Equal("16777217 8388608 12.5", Text("N", "th"));
        GalvanicCellShield.durationSeconds = 7;
        // A NaN value leaves the whole row unwritten, so the old text stays even though the
        // duration is now 7.
        GalvanicCellShield.shieldFraction = float.NaN;
        Tick(1f);
        Assert.Equal("16777217 8388608 12.5", Text("N", "th"));
        GalvanicCellShield.shieldFraction = 0.5f;
        Tick(1f);
        // 7 × 0.5 gives 3.5, and 0.5 × 100 gives 50.
        Assert.Equal("7 3.5 50", Text("N", "th"));
    }

    [Fact]
    public void UnchangedTextIsNotWrittenAgainAndOnlyThaiIsCounted()
    {
        Start(new[] { Row("TH", "th", "{0}", Shield + "durationSeconds|1"), Row("HI", "hi", "{0}", Shield + "shieldFraction|100") }, new string[0]);
        Tick(1f);
        // Two rows are written, but the count is 1 because only the Thai row counts.
        Assert.Contains("integradas com valores do jogo: 1.", log.ToString());
        // The TH text is overwritten from outside. Its computed value has not changed, so the
        // plug-in does not write it again and "kept" stays.
        LanguageAPI.AddOrUpdateToken("TH", "kept", "th");
        log.GetStringBuilder().Clear();
        GalvanicCellShield.shieldFraction = 0.5f;
        Tick(1f);
        Assert.Equal("50", Text("HI", "hi"));
        Assert.Equal("kept", Text("TH", "th"));
        // Only a Hindi text changed, so no count line is logged.
        Assert.DoesNotContain("integradas", log.ToString());
    }

    [Fact]
    public void AFeatherWithoutAKeyNameWritesNothing()
    {
        Start();
        // An empty key name leaves the feather text as the bare token.
        TornFeather.featherKey = "";
        Tick(1f);
        Assert.Equal(Feather, Text(Feather, "th"));
    }
}
