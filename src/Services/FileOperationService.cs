/*
 * Plans and performs batch renames and batch creation of folder trees. Each Build method validates
 * the rule and its inputs, derives names through NamingEngine and returns a list of OperationItem.
 * The matching Execute method checks that list again and applies it, and on any exception it
 * undoes this run's completed steps before rethrowing. Kind is compared with the file kind string
 * to choose between File and Directory calls.
 */
using UpCreateFF.Models;

namespace UpCreateFF.Services;

public static class FileOperationService
{
    /// <summary>
    /// Duplicates are removed, ignoring case, before indexing, so the index i passed to BuildName
    /// is the item's position among distinct paths. Files keep their extension, and each target
    /// stays in the source's parent directory.
    /// </summary>
    public static IReadOnlyList<OperationItem> BuildRenamePlan(IEnumerable<string> paths, NamingRule rule)
    {
        NamingEngine.Validate(rule);
        var items = paths.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        if (items.Count == 0) throw new InvalidOperationException("변경할 파일이나 폴더를 선택하세요.");
        // A folder and something inside it can't be selected together: renaming the folder would
        // leave the inner item's source path pointing nowhere.
        ValidateNoNestedSelections(items);
        var plan = new List<OperationItem>();
        for (var i = 0; i < items.Count; i++)
        {
            var source = Path.GetFullPath(items[i]);
            var isFile = File.Exists(source); var isDirectory = Directory.Exists(source);
            if (!isFile && !isDirectory) throw new InvalidOperationException($"대상을 찾을 수 없습니다: {source}");
            var name = NamingEngine.BuildName(rule, i, Path.GetFileName(source), isFile);
            var parent = Path.GetDirectoryName(source) ?? throw new InvalidOperationException($"상위 경로를 확인할 수 없습니다: {source}");
            plan.Add(new() { SourcePath = source, TargetPath = Path.Combine(parent, name), Kind = isFile ? "파일" : "폴더" });
        }
        ValidateRenamePlan(plan);
        return plan;
    }

    /// <summary>
    /// Runs in two passes. Each changing item first moves to a unique temp name in its own
    /// directory, then each temp moves to its target, so items can swap or chain names without a
    /// target being occupied mid-run.
    /// </summary>
    public static void ExecuteRename(IReadOnlyList<OperationItem> plan)
    {
        ValidateRenamePlan(plan);
        var changed = new List<OperationItem>();
        var staged = new List<(OperationItem Item, string TempPath)>();
        try
        {
            // Comparison is ordinal, so a case-only rename still goes through the temp name.
            foreach (var item in plan.Where(x => !string.Equals(x.SourcePath, x.TargetPath, StringComparison.Ordinal)))
            {
                var tempPath = Path.Combine(Path.GetDirectoryName(item.SourcePath)!, $".upcreateff-{Guid.NewGuid():N}.tmp");
                Move(item.SourcePath, tempPath, item.Kind == "파일");
                staged.Add((item, tempPath));
            }
            foreach (var (item, tempPath) in staged)
            {
                Move(tempPath, item.TargetPath, item.Kind == "파일");
                changed.Add(item);
            }
        }
        catch
        {
            // Fully moved items go back from target to source, newest first. Then items still at a
            // temp name go back to source. Each move happens only if the entry exists and the
            // original path is free.
            foreach (var changedItem in ((IEnumerable<OperationItem>)changed).Reverse())
                if ((File.Exists(changedItem.TargetPath) || Directory.Exists(changedItem.TargetPath)) && !File.Exists(changedItem.SourcePath) && !Directory.Exists(changedItem.SourcePath))
                    Move(changedItem.TargetPath, changedItem.SourcePath, changedItem.Kind == "파일");
            foreach (var (item, tempPath) in ((IEnumerable<(OperationItem Item, string TempPath)>)staged).Reverse())
                if ((File.Exists(tempPath) || Directory.Exists(tempPath)) && !File.Exists(item.SourcePath) && !Directory.Exists(item.SourcePath))
                    Move(tempPath, item.SourcePath, item.Kind == "파일");
            throw;
        }
    }

    /// <summary>
    /// Plans rootCount top-level folders, each with childrenPerFolder children per level, down to
    /// depth levels. With createFiles the deepest level becomes empty files. All limits are checked
    /// before any path is built.
    /// </summary>
    public static IReadOnlyList<OperationItem> BuildCreatePlan(string basePath, int rootCount, int depth, int childrenPerFolder, bool createFiles, NamingRule rule)
    {
        NamingEngine.Validate(rule);
        if (string.IsNullOrWhiteSpace(basePath)) throw new InvalidOperationException("기준 폴더를 선택하세요.");
        if (!Directory.Exists(basePath)) throw new InvalidOperationException("기준 폴더가 존재하지 않습니다.");
        if (rootCount <= 0) throw new InvalidOperationException("최상위 생성 개수를 1개 이상 지정하세요.");
        if (depth <= 0) throw new InvalidOperationException("폴더 깊이를 1 이상 지정해야 실행할 수 있습니다.");
        if (childrenPerFolder <= 0) throw new InvalidOperationException("폴더별 생성 개수를 1개 이상 지정해야 실행할 수 있습니다.");
        if (depth > 20) throw new InvalidOperationException("안전을 위해 폴더 깊이는 최대 20입니다.");
        // The estimate is capped at 100,000 before recursion, which also keeps the int cast of the
        // list capacity in range.
        var estimated = EstimateCount(rootCount, depth, childrenPerFolder);
        if (estimated > 100_000) throw new InvalidOperationException($"예상 생성 개수 {estimated:N0}개는 안전 한도 100,000개를 초과합니다.");
        var plan = new List<OperationItem>((int)estimated);
        // One counter shared by every level numbers names in depth-first order. With 2 roots,
        // depth 2 and 2 children: root 0 gets index 0, its children 1 and 2; root 1 gets 3, its
        // children 4 and 5. No original name is passed, so {name} becomes empty.
        var sequence = 0;
        void AddLevel(string currentPath, int currentDepth)
        {
            // A node is added before its children, so in plan order every parent comes before
            // anything inside it.
            plan.Add(new() { SourcePath = "", TargetPath = currentPath, Kind = createFiles && currentDepth == depth ? "파일" : "폴더" });
            if (currentDepth >= depth || createFiles && currentDepth == depth) return;
            for (var i = 0; i < childrenPerFolder; i++)
            {
                var childName = NamingEngine.BuildName(rule, sequence++);
                AddLevel(Path.Combine(currentPath, childName), currentDepth + 1);
            }
        }
        for (var root = 0; root < rootCount; root++)
        {
            var rootName = NamingEngine.BuildName(rule, sequence++);
            AddLevel(Path.Combine(Path.GetFullPath(basePath), rootName), 1);
        }

        // A rule whose output doesn't change with the index would give siblings the same path.
        // This catches that before anything touches the disk.
        var duplicate = plan.GroupBy(x => x.TargetPath, StringComparer.OrdinalIgnoreCase).FirstOrDefault(g => g.Count() > 1);
        if (duplicate is not null) throw new InvalidOperationException("규칙이 같은 경로를 두 번 만듭니다: " + duplicate.Key);
        var existing = plan.FirstOrDefault(x => File.Exists(x.TargetPath) || Directory.Exists(x.TargetPath));
        if (existing is not null) throw new InvalidOperationException("이미 존재하는 대상이 있습니다: " + existing.TargetPath);
        return plan;
    }

    /// <summary>
    /// Only entries this run created are recorded, so rollback leaves entries that existed before
    /// untouched.
    /// </summary>
    public static void ExecuteCreate(IReadOnlyList<OperationItem> plan)
    {
        var createdFiles = new List<string>();
        var createdFolders = new List<string>();

        try
        {
            foreach (var item in plan)
            {
                // Existence is checked again because the disk may have changed since the plan was
                // built.
                if (File.Exists(item.TargetPath) || Directory.Exists(item.TargetPath))
                    throw new IOException("이미 존재하는 대상이 있습니다: " + item.TargetPath);

                if (item.Kind == "파일")
                {
                    var parent = Path.GetDirectoryName(item.TargetPath)!;
                    if (!Directory.Exists(parent))
                    {
                        Directory.CreateDirectory(parent);
                        createdFolders.Add(parent);
                    }

                    using var _ = File.Create(item.TargetPath);
                    createdFiles.Add(item.TargetPath);
                }
                else
                {
                    Directory.CreateDirectory(item.TargetPath);
                    createdFolders.Add(item.TargetPath);
                }
            }
        }
        catch
        {
            // Files go first. Folders follow, longest path first, so children are removed before
            // parents; a folder is deleted only when empty.
            foreach (var file in ((IEnumerable<string>)createdFiles).Reverse())
                if (File.Exists(file)) File.Delete(file);
            foreach (var folder in createdFolders.Distinct(StringComparer.OrdinalIgnoreCase).OrderByDescending(x => x.Length))
                if (Directory.Exists(folder) && !Directory.EnumerateFileSystemEntries(folder).Any()) Directory.Delete(folder);
            throw;
        }
    }

    /// <summary>
    /// Sums the nodes per level: roots, then roots times children, for depth levels. Example: 2
    /// roots, depth 3 and 3 children give 2 + 6 + 18 = 26. It returns as soon as the total passes
    /// 100,000, since the caller only needs to know the limit is exceeded.
    /// </summary>
    private static long EstimateCount(int roots, int depth, int children)
    {
        long total = 0;
        long current = roots;
        for (var level = 0; level < depth; level++)
        {
            total = checked(total + current);
            current = checked(current * children);
            if (total > 100_000) return total;
        }
        return total;
    }

    /// <summary>
    /// Rejects two targets that match ignoring case. It also rejects a target that already exists
    /// on disk, unless that path is another item's source or equals the item's own source ignoring
    /// case (a case-only rename).
    /// </summary>
    private static void ValidateRenamePlan(IReadOnlyList<OperationItem> plan)
    {
        var duplicate = plan.GroupBy(x => x.TargetPath, StringComparer.OrdinalIgnoreCase).FirstOrDefault(g => g.Count() > 1);
        if (duplicate is not null) throw new InvalidOperationException("여러 항목의 변경 이름이 같습니다: " + duplicate.Key);
        var sources = plan.Select(x => x.SourcePath).ToHashSet(StringComparer.OrdinalIgnoreCase);
        foreach (var item in plan.Where(x => (File.Exists(x.TargetPath) || Directory.Exists(x.TargetPath)) && !sources.Contains(x.TargetPath) && !string.Equals(x.SourcePath, x.TargetPath, StringComparison.OrdinalIgnoreCase)))
            throw new InvalidOperationException("같은 이름의 대상이 이미 있습니다: " + item.TargetPath);
    }

    private static void ValidateNoNestedSelections(IReadOnlyList<string> paths)
    {
        var fullPaths = paths.Select(Path.GetFullPath).ToList();
        for (var i = 0; i < fullPaths.Count; i++)
        {
            if (!Directory.Exists(fullPaths[i])) continue;
            // The trailing separator keeps a sibling such as data2 from counting as inside the
            // folder data.
            var directoryPrefix = fullPaths[i].TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            for (var j = 0; j < fullPaths.Count; j++)
                if (i != j && fullPaths[j].StartsWith(directoryPrefix, StringComparison.OrdinalIgnoreCase))
                    throw new InvalidOperationException("상위 폴더와 그 안의 파일/폴더는 동시에 이름을 변경할 수 없습니다. 각각 나누어 실행하세요.");
        }
    }

    private static void Move(string source, string target, bool isFile)
    {
        if (isFile) File.Move(source, target); else Directory.Move(source, target);
    }
}
