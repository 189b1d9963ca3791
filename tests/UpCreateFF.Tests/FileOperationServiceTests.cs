/*
 * Runs FileOperationService end to end in a throwaway temp folder: each test builds a plan,
 * executes it, and checks both the planned names and what ends up on disk, including that failed
 * runs leave the folder as it was.
 */
using UpCreateFF.Models;
using UpCreateFF.Services;

namespace UpCreateFF.Tests;

public sealed class FileOperationServiceTests : IDisposable
{
    /// <summary>
    /// Each test instance gets its own fresh folder, so the entry counts asserted below see only
    /// that test's files.
    /// </summary>
    private readonly string _root = Directory.CreateTempSubdirectory("upcreateff-").FullName;

    public void Dispose() => Directory.Delete(_root, true);

    // Filled the way MainWindow.ReadRenameRule and ReadCreateRule fill it from the window's defaults.
    internal static NamingRule Rule(string template, int numberStart = 1, int numberStep = 1, int digits = 3) => new()
    {
        Template = template,
        BaseDate = new DateTime(2026, 1, 10),
        DateStartOffset = 0,
        DateStepDays = 0,
        DateFormat = "yyyyMMdd",
        NumberStart = numberStart,
        NumberStep = numberStep,
        NumberDigits = digits,
        Separator = "_"
    };

    /// <summary>
    /// Each file holds its own original name as content, which lets a test see where a file went
    /// after a rename.
    /// </summary>
    private string Make(string name, bool folder = false)
    {
        var path = Path.Combine(_root, name);
        if (folder) Directory.CreateDirectory(path); else File.WriteAllText(path, name);
        return path;
    }

    [Fact]
    public void RenameMovesFilesAndFoldersAsPreviewed()
    {
        // Numbers follow selection order, and each file keeps its extension after the template's
        // result while the folder gets none.
        var plan = FileOperationService.BuildRenamePlan([Make("a.txt"), Make("b.log"), Make("dir", true)], Rule("{name}{sep}{num}"));
        FileOperationService.ExecuteRename(plan);

        Assert.Equal(["a_001.txt", "b_002.log", "dir_003"], plan.Select(x => x.TargetName));
        Assert.Equal("a.txt", File.ReadAllText(Path.Combine(_root, "a_001.txt")));
        Assert.True(File.Exists(Path.Combine(_root, "b_002.log")));
        Assert.True(Directory.Exists(Path.Combine(_root, "dir_003")));
        Assert.Equal(3, Directory.GetFileSystemEntries(_root).Length);
    }

    [Fact]
    public void RenameSwapsTwoNames()
    {
        // Counting down from 2 gives 1.txt the name 2.txt and 2.txt the name 1.txt.
        FileOperationService.ExecuteRename(FileOperationService.BuildRenamePlan([Make("1.txt"), Make("2.txt")], Rule("{num}", 2, -1, 1)));

        Assert.Equal("1.txt", File.ReadAllText(Path.Combine(_root, "2.txt")));
        Assert.Equal("2.txt", File.ReadAllText(Path.Combine(_root, "1.txt")));
    }

    [Fact]
    public void RenameRefusesNestedSelectionsAndExistingTargets()
    {
        var folder = Make("dir", true);
        var inner = Make(Path.Combine("dir", "x.txt"));
        // Selecting a folder together with a file inside it is refused while planning.
        Assert.Throws<InvalidOperationException>(() => FileOperationService.BuildRenamePlan([folder, inner], Rule("{name}{num}")));

        Make("taken.txt");
        // A target name already held by an unselected entry is refused too.
        Assert.Throws<InvalidOperationException>(() => FileOperationService.BuildRenamePlan([Make("a.txt")], Rule("taken")));
    }

    [Fact]
    public void RenameFailingMidwayRollsEverythingBack()
    {
        var a = Make("a.txt");
        var b = Make("b.txt");
        // The second target sits in a folder that does not exist, so its move throws after the
        // first move has succeeded.
        OperationItem[] plan =
        [
            new() { SourcePath = a, TargetPath = Path.Combine(_root, "x.txt"), Kind = "파일" },
            new() { SourcePath = b, TargetPath = Path.Combine(_root, "missing", "y.txt"), Kind = "파일" }
        ];

        Assert.ThrowsAny<IOException>(() => FileOperationService.ExecuteRename(plan));
        Assert.Equal("a.txt", File.ReadAllText(a));
        Assert.Equal("b.txt", File.ReadAllText(b));
        // Both originals keep their content and x.txt is gone, so the finished first move was
        // undone.
        Assert.Equal(2, Directory.GetFileSystemEntries(_root).Length);
    }

    [Fact]
    public void CreateBuildsTheEstimatedTreeWithFilesLast()
    {
        // 2 roots, depth 3, 3 children: 2 + 6 + 18 = 26 entries, as EstimateCount's comment says.
        var plan = FileOperationService.BuildCreatePlan(_root, 2, 3, 3, true, Rule("{date}{sep}{num}"));
        FileOperationService.ExecuteCreate(plan);

        Assert.Equal(26, plan.Count);
        // The third plan entry lies three levels down the first branch, numbered 001 to 003 in
        // plan order.
        Assert.Equal(Path.Combine(_root, "20260110_001", "20260110_002", "20260110_003"), plan[2].TargetPath);
        Assert.Equal(18, Directory.GetFiles(_root, "*", SearchOption.AllDirectories).Length);
        // With the files flag set, the 18 deepest entries become files and the 2 + 6 upper ones
        // stay folders.
        Assert.Equal(8, Directory.GetDirectories(_root, "*", SearchOption.AllDirectories).Length);
    }

    [Fact]
    public void CreateRefusesRepeatedNamesLimitsAndExistingTargets()
    {
        // Two roots from a template without {num} would get the same name, so planning refuses.
        Assert.Throws<InvalidOperationException>(() => FileOperationService.BuildCreatePlan(_root, 2, 1, 1, false, Rule("same")));
        Assert.Throws<InvalidOperationException>(() => FileOperationService.BuildCreatePlan(_root, 1, 21, 1, false, Rule("{num}")));
        // Ten roots, depth 6 and ten children would need 10 + 100 + ... + 1,000,000 = 1,111,110
        // entries, which is refused.
        Assert.Throws<InvalidOperationException>(() => FileOperationService.BuildCreatePlan(_root, 10, 6, 10, false, Rule("{num}")));
        Make("001", true);
        Assert.Throws<InvalidOperationException>(() => FileOperationService.BuildCreatePlan(_root, 1, 1, 1, false, Rule("{num}")));
        // Only the 001 folder remains, so the failed planning calls created nothing.
        Assert.Single(Directory.GetFileSystemEntries(_root));
    }

    [Fact]
    public void CreateRemovesWhatItMadeWhenATargetAppears()
    {
        var plan = FileOperationService.BuildCreatePlan(_root, 2, 2, 1, false, Rule("{num}"));
        // This file takes one of the plan's names after planning has checked them, so the clash
        // only shows during execution.
        var intruder = Make("003");

        Assert.Throws<IOException>(() => FileOperationService.ExecuteCreate(plan));
        // Everything the run had already made is removed, leaving only the intruder.
        Assert.Equal([intruder], Directory.GetFileSystemEntries(_root));
    }
}
