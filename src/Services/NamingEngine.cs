/*
 * Turns a NamingRule and an item index into one Windows file or folder name, and checks a rule's
 * settings up front. The index advances both the number (NumberStart + index × NumberStep) and the
 * date (BaseDate + DateStartOffset + index × DateStepDays days).
 */
using UpCreateFF.Models;

namespace UpCreateFF.Services;

public static class NamingEngine
{
    private static readonly char[] InvalidChars = Path.GetInvalidFileNameChars();

    /// <summary>
    /// With the default rule, index 2 for report.txt with preserveExtension gives number 3, printed
    /// as 003, and a date two days past BaseDate: report_&lt;date&gt;_003.txt. The checks run
    /// before the original extension is added back.
    /// </summary>
    public static string BuildName(NamingRule rule, int index, string originalName = "", bool preserveExtension = false)
    {
        var extension = preserveExtension ? Path.GetExtension(originalName) : string.Empty;
        var nameWithoutExtension = preserveExtension ? Path.GetFileNameWithoutExtension(originalName) : originalName;
        var number = checked(rule.NumberStart + index * rule.NumberStep);
        // The long cast keeps the day product from overflowing int.
        var date = rule.BaseDate.AddDays(rule.DateStartOffset).AddDays((long)index * rule.DateStepDays);
        var result = rule.Template
            .Replace("{name}", nameWithoutExtension, StringComparison.OrdinalIgnoreCase)
            .Replace("{date}", date.ToString(rule.DateFormat, System.Globalization.CultureInfo.InvariantCulture), StringComparison.OrdinalIgnoreCase)
            .Replace("{num}", number.ToString($"D{rule.NumberDigits}", System.Globalization.CultureInfo.InvariantCulture), StringComparison.OrdinalIgnoreCase)
            .Replace("{sep}", rule.Separator, StringComparison.OrdinalIgnoreCase).Trim();
        if (string.IsNullOrWhiteSpace(result)) throw new InvalidOperationException("생성된 이름이 비어 있습니다.");
        if (result.IndexOfAny(InvalidChars) >= 0) throw new InvalidOperationException("이름에 사용할 수 없는 문자가 있습니다: " + result);
        if (result.EndsWith(' ') || result.EndsWith('.')) throw new InvalidOperationException("Windows 이름은 공백이나 마침표로 끝날 수 없습니다.");
        if (IsReservedWindowsName(result)) throw new InvalidOperationException("Windows 예약 이름은 사용할 수 없습니다: " + result);
        return result + extension;
    }

    /// <summary>
    /// Formatting BaseDate once makes a bad DateFormat fail here instead of in BuildName. The
    /// checked sum rejects a first step that overflows int.
    /// </summary>
    public static NamingRule Validate(NamingRule rule)
    {
        if (string.IsNullOrWhiteSpace(rule.Template)) throw new InvalidOperationException("이름 규칙을 입력하세요.");
        if (rule.NumberDigits is < 1 or > 12) throw new InvalidOperationException("숫자 자리수는 1~12 사이여야 합니다.");
        try
        {
            rule.BaseDate.ToString(rule.DateFormat, System.Globalization.CultureInfo.InvariantCulture);
            _ = checked(rule.NumberStart + rule.NumberStep);
        }
        catch (FormatException) { throw new InvalidOperationException("날짜 형식이 올바르지 않습니다. 예: yyyyMMdd"); }
        catch (OverflowException) { throw new InvalidOperationException("숫자 시작값 또는 증감값이 너무 큽니다."); }
        return rule;
    }

    private static bool IsReservedWindowsName(string name)
    {
        // The extension is stripped first, so CON.txt is rejected as well as CON. COM and LPT
        // count only with a single digit from 1 to 9.
        var baseName = Path.GetFileNameWithoutExtension(name).ToUpperInvariant();
        return baseName is "CON" or "PRN" or "AUX" or "NUL" || (baseName.Length == 4 && (baseName.StartsWith("COM", StringComparison.Ordinal) || baseName.StartsWith("LPT", StringComparison.Ordinal)) && baseName[3] is >= '1' and <= '9');
    }
}
