/*
 * Naming settings: a template whose placeholders NamingEngine fills with date and number values
 * derived from each item's index.
 */
namespace UpCreateFF.Models;

public sealed class NamingRule
{
    /// <summary>
    /// Separator reaches a name only through a {sep} placeholder.
    /// </summary>
    public string Template { get; init; } = "{name}_{date}_{num}";
    public DateTime BaseDate { get; init; } = DateTime.Today;
    public int DateStartOffset { get; init; }
    public int DateStepDays { get; init; } = 1;
    public string DateFormat { get; init; } = "yyyyMMdd";
    public int NumberStart { get; init; } = 1;
    public int NumberStep { get; init; } = 1;
    public int NumberDigits { get; init; } = 3;
    public string Separator { get; init; } = "_";
}
