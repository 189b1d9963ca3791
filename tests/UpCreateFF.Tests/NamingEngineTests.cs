/*
 * Checks NamingEngine's name building and rule validation, reusing FileOperationServiceTests.Rule
 * for rules filled with the window's defaults.
 */
using UpCreateFF.Models;
using UpCreateFF.Services;
using static UpCreateFF.Tests.FileOperationServiceTests;

namespace UpCreateFF.Tests;

public sealed class NamingEngineTests
{
    [Fact]
    public void BuildNameFillsEveryPlaceholder()
    {
        var rule = new NamingRule
        {
            Template = "{NAME}{sep}{date}{sep}{num}",
            BaseDate = new DateTime(2026, 1, 10),
            DateStartOffset = 2,
            DateStepDays = 3,
            DateFormat = "yyyy-MM-dd",
            NumberStart = 5,
            NumberStep = 10,
            NumberDigits = 4,
            Separator = "~"
        };

        // At index 2 the date is 10 Jan + 2 + 3 × 2 = 18 Jan and the number is 5 + 10 × 2 = 25,
        // padded to 0025; with the flag set, .txt is left out of {NAME} and added at the end.
        Assert.Equal("report~2026-01-18~0025.txt", NamingEngine.BuildName(rule, 2, "report.txt", true));
        // Without the flag, the whole source name, extension included, fills the placeholder.
        Assert.Equal("report.txt~2026-01-12~0005", NamingEngine.BuildName(rule, 0, "report.txt"));
    }

    [Fact]
    public void BuildNameRefusesNamesWindowsCannotHold()
    {
        // Device names are refused whatever their case or extension, as are a trailing dot, a
        // slash, and {name} with no source name given.
        foreach (var template in new[] { "CON", "com1.txt", "lpt9", "a.", "a/b", "{name}" })
            Assert.Throws<InvalidOperationException>(() => NamingEngine.BuildName(Rule(template), 0));
        Assert.Equal("COM0", NamingEngine.BuildName(Rule("COM0"), 0));
        // Surrounding spaces are trimmed, so a name never ends in one.
        Assert.Equal("a", NamingEngine.BuildName(Rule(" a "), 0));
    }

    [Fact]
    public void ValidateRefusesBadRules()
    {
        Assert.Throws<InvalidOperationException>(() => NamingEngine.Validate(Rule(" ")));
        // Digit counts 0 and 13 are refused while 12 is accepted below, so the tested bounds are 1
        // and 12.
        Assert.Throws<InvalidOperationException>(() => NamingEngine.Validate(Rule("{num}", digits: 0)));
        Assert.Throws<InvalidOperationException>(() => NamingEngine.Validate(Rule("{num}", digits: 13)));
        Assert.Throws<InvalidOperationException>(() => NamingEngine.Validate(Rule("{num}", int.MaxValue)));
        Assert.Throws<InvalidOperationException>(() => NamingEngine.Validate(new NamingRule { DateFormat = "%" }));
        NamingEngine.Validate(Rule("{num}", digits: 12));
    }
}
