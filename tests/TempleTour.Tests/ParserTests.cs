/*
 * Checks the helpers that turn the official list page and the temple database's JSON into records:
 * status cells, dates, slugs, official URLs, list rows and database entries, plus the per-group
 * counts.
 */
using TempleTour.Catalog;

namespace TempleTour.Tests;

public class StatusGroupsTests
{
    /// <summary>
    /// A fixed Today keeps the dated cases stable: a date before it means open, and a date after it
    /// means still to come.
    /// </summary>
    private static readonly DateOnly Today = new(2026, 12, 10);

    [Theory]
    [InlineData("Renovation", TempleGroup.BeingRenovated)]
    [InlineData("Under Construction", TempleGroup.UnderConstruction)]
    [InlineData("Announced", TempleGroup.Announced)]
    [InlineData("Site Announcement Pending", TempleGroup.Announced)]
    public void ClassifiesStatusWords(string cell, TempleGroup group)
    {
        // Word statuses carry no date and are never future, and "Site Announcement Pending" counts
        // as Announced.
        Assert.Equal(new ClassifiedStatus(group, null, false), StatusGroups.Classify(cell, Today));
    }

    [Fact]
    public void DateBeforeTodayIsInOperationAndLaterIsFutureConstruction()
    {
        Assert.Equal(new ClassifiedStatus(TempleGroup.InOperation, new DateOnly(2000, 5, 1), false),
            StatusGroups.Classify("May 1, 2000", Today));
        // Day-first text parses too, and a date after Today puts the temple under construction
        // with the future flag set.
        Assert.Equal(new ClassifiedStatus(TempleGroup.UnderConstruction, new DateOnly(2099, 6, 2), true),
            StatusGroups.Classify("2 June 2099", Today));
    }

    [Fact]
    public void CountPutsEveryOtherGroupWithAnnounced()
    {
        var counts = StatusGroups.Count(new[]
        {
            new TempleRecord { Group = TempleGroup.InOperation },
            new TempleRecord { Group = TempleGroup.BeingRenovated },
            new TempleRecord { Group = TempleGroup.UnderConstruction },
            new TempleRecord { Group = TempleGroup.Announced },
            new TempleRecord()
        });
        // The bare record is counted with Announced in the fourth count, so its default group is
        // not InOperation; Total sums all four counts to 5.
        Assert.Equal(new TempleCounts(1, 1, 1, 2), counts);
        Assert.Equal(5, counts.Total);
    }
}

public class ChurchDateTests
{
    [Theory]
    [InlineData("May 1, 2000", true)]
    [InlineData("1\u00A0May 2000", true)]
    [InlineData("May 1 – June 2, 2000", false)]
    [InlineData("May 1, 2000 to June 2, 2000", false)]
    [InlineData("2000-05-01", true)]
    [InlineData("5/1", false)]
    public void TryParseTakesFullDatesOnly(string text, bool parsed)
    {
        Assert.Equal(parsed, ChurchDate.TryParse(text, out var date));
        // A rejected text leaves date at its default. Month-first, day-first with a no-break
        // space, and ISO forms are accepted; ranges and a date without a year fail.
        Assert.Equal(parsed ? new DateOnly(2000, 5, 1) : default, date);
    }
}

public class SlugTests
{
    [Fact]
    public void NormalizeStripsPathQueryAndCase()
    {
        // The leading path, the query and a trailing hyphen are removed and case is folded;
        // percent escapes are decoded, so %27 becomes an apostrophe.
        Assert.Equal("manchester-england", Slug.Normalize("/Temples/Details/Manchester-England-?lang=eng"));
        Assert.Equal("nuku'alofa-tonga", Slug.Normalize("nuku%27alofa-tonga"));
    }

    [Fact]
    public void LooseDropsBothApostrophes()
    {
        // Typographic and straight apostrophes are both dropped, so the two spellings meet on one
        // loose key.
        Assert.Equal("nukualofa-tonga", Slug.Loose("Nuku\u2019alofa-Tonga"));
        Assert.Equal("nukualofa-tonga", Slug.Loose("nuku'alofa-tonga"));
    }
}

public class ChurchUrlTests
{
    [Theory]
    [InlineData("https://www.churchofjesuschrist.org/temples/details/x", true)]
    [InlineData("https://churchofjesuschrist.org/", true)]
    [InlineData("http://www.churchofjesuschrist.org/", false)]
    [InlineData("https://churchofjesuschrist.org.example.com/", false)]
    [InlineData("/temples/details/x", false)]
    public void IsOfficialOnlyForHttpsChurchHosts(string url, bool official)
    {
        // Only https on the official host or its www form passes; plain http, a look-alike host
        // with more labels after it, and a relative path all fail.
        Assert.Equal(official, ChurchUrl.IsOfficial(url));
    }
}

public class OfficialListParserTests
{
    private static string Row(string href, string name, string location, string status) =>
        $"<a class=\"DataList_templeName__a\" href=\"{href}\"><span>{name}</span></a>" +
        $"<span class=\"DataList_templeLocation__b\">{location}</span>" +
        $"<span class=\"DataList_dedicated__c\">{status}</span>";

    [Fact]
    public void ParseReadsDecodedRowsOnceAndDropsOthers()
    {
        // The second row has the same slug as the first once decoded and lowercased, and the third
        // links off the official host, so only the first row is kept.
        var html = Row("/temples/details/Nuku&#39;alofa-Tonga?lang=eng", "Nuku&#39;alofa Tonga Temple", "Nuku&#39;alofa,&nbsp;Tonga", "August 9, 1983")
            + Row("/temples/details/nuku'alofa-tonga?lang=eng", "Again", "Again", "Announced")
            + Row("https://www.example.com/news", "Not A Temple", "Nowhere", "Announced");

        var temple = Assert.Single(OfficialListParser.Parse(html, new DateOnly(2026, 1, 1)));

        // Entities are decoded, with &nbsp; becoming a plain space; the relative href is made
        // absolute on the official host; the id is the normalized slug; and a date before the
        // given day makes the temple InOperation.
        Assert.Equal(new OfficialTemple("nuku'alofa-tonga", "Nuku'alofa Tonga Temple", "Nuku'alofa, Tonga",
            "https://www.churchofjesuschrist.org/temples/details/Nuku'alofa-Tonga?lang=eng",
            TempleGroup.InOperation, new DateOnly(1983, 8, 9), false), temple);
    }

    [Fact]
    public void ParseOfEmptyPageIsEmpty()
    {
        Assert.Empty(OfficialListParser.Parse(" ", new DateOnly(2026, 1, 1)));
    }
}

public class TempleDbParserTests
{
    [Fact]
    public void ParseReadsListKeepingValidPointsAndFirstMilestones()
    {
        var json = """
            {"temples":[
              {"id":"Provo-Utah","location":{"latitude":"40.2","longitude":"-111.6"},
               "timeline":[{"milestone":"Groundbreaking","date":"May 1, 1970"},
                           {"milestone":"Groundbreaking","date":"May 1, 1971"},
                           {"milestone":"Dedicated","date":"February 9, 1972"},
                           {"milestone":"Dedicated","date":"February 9, 1970"}]},
              {"id":"null-island","location":{"latitude":0,"longitude":0}},
              {"id":"off-world","location":{"latitude":100,"longitude":10}},
              {"location":{"latitude":1,"longitude":1}}],
             "pagination":{"hasMore":true}}
            """;

        var facts = TempleDbParser.Parse(json);

        // Ids are lowercased, and coordinates may be strings or numbers. Of repeated milestones
        // the earliest date is kept, so Dedicated is the second-listed 1970 entry. Points at 0,0
        // or at latitude 100 become null but their temple stays, while an entry without an id is
        // dropped.
        Assert.Equal(new[]
        {
            new TempleDbFact("provo-utah", 40.2, -111.6, new DateOnly(1970, 5, 1), new DateOnly(1970, 2, 9)),
            new TempleDbFact("null-island", null, null, null, null),
            new TempleDbFact("off-world", null, null, null, null)
        }, facts);
        Assert.True(TempleDbParser.HasMore(json));
    }

    [Fact]
    public void ParseReadsSingleTempleForm()
    {
        var json = """{"temple":{"id":"bern-switzerland","location":{"latitude":46.9,"longitude":7.5}},"pagination":{"hasMore":false}}""";

        Assert.Equal(new[] { new TempleDbFact("bern-switzerland", 46.9, 7.5, null, null) }, TempleDbParser.Parse(json));
        Assert.False(TempleDbParser.HasMore(json));
        // A single "temple" object is read like a one-entry list, and text that is not JSON yields
        // no facts instead of throwing.
        Assert.Empty(TempleDbParser.Parse("not json"));
    }
}
