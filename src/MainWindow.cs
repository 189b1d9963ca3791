/*
 * Main window of a batch file tool with two workflows. One renames the listed target paths by a
 * naming rule, and the other builds a tree of new files or folders under a base path. Each
 * workflow first builds a plan through FileOperationService, shows it in a grid, and on execution
 * rebuilds the plan, asks for confirmation, and runs it. Input is read from the controls at click
 * time. Bad values throw InvalidOperationException, which TryAction turns into a status line and
 * an error box. Adding or removing targets, or picking a new base folder, drops the matching
 * preview so a stale plan is not left on screen.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using UpCreateFF.Models;
using UpCreateFF.Services;
using UpdaterLab.Licensing;

namespace UpCreateFF;

public partial class MainWindow
{
    public MainWindow(LicenseSession session)
    {
        InitializeComponent();
        // The license label falls back to a default text when the session has no name.
        var licenseName = string.IsNullOrWhiteSpace(session.LicenseName) ? "사용 라이선스" : session.LicenseName;
        // With an expiry, shows a start to end range and the remaining days from the local expiry
        // date back to today, floored at zero. An expiry three days ahead shows 3, and a past one
        // shows 0. The start is StartsAt, or LastValidatedAt when that is null.
        var expiry = session.ExpiresAt.HasValue
            ? $"{(session.StartsAt ?? session.LastValidatedAt).ToLocalTime():yyyy.MM.dd} ~ {session.ExpiresAt.Value.ToLocalTime():yyyy.MM.dd} · 남은 기간 {Math.Max(0, (int)Math.Ceiling((session.ExpiresAt.Value.ToLocalTime().Date - DateTime.Today).TotalDays))}일"
            : "기간 제한 없음";
        LicenseText.Text = $"계정 {session.UserId}  ·  {licenseName}  ·  {expiry}";
        // The list is bound to the live collection, so Add, Remove and Clear on _targets appear in
        // the UI without rebinding.
        TargetList.ItemsSource = _targets;
        RenameBaseDate.SelectedDate = DateTime.Today;
        CreateBaseDate.SelectedDate = DateTime.Today;
    }

    private void AddFiles_Click(object sender, RoutedEventArgs e)
    {
        var dialog = new OpenFileDialog
        {
            Title = "이름을 변경할 파일 선택",
            Multiselect = true,
            CheckFileExists = true
        };
        if (dialog.ShowDialog(this) == true)
            AddTargets(dialog.FileNames);
    }

    private void AddFolder_Click(object sender, RoutedEventArgs e)
    {
        var folder = SelectFolder("이름을 변경할 폴더 선택");
        if (folder != null) AddTargets([folder]);
    }

    private void RemoveSelected_Click(object sender, RoutedEventArgs e)
    {
        // The selection is copied with ToList first, because removing items from _targets also
        // changes SelectedItems while it is being enumerated.
        foreach (var item in TargetList.SelectedItems.Cast<string>().ToList())
            _targets.Remove(item);
        ClearRenamePreview();
    }

    private void ClearTargets_Click(object sender, RoutedEventArgs e)
    {
        _targets.Clear();
        ClearRenamePreview();
    }

    private void TargetList_Drop(object sender, DragEventArgs e)
    {
        // Only Explorer-style file drops that arrive as a string array are accepted. Other drag
        // data is ignored.
        if (e.Data.GetDataPresent(DataFormats.FileDrop) && e.Data.GetData(DataFormats.FileDrop) is string[] paths)
            AddTargets(paths);
    }

    private void BrowseBase_Click(object sender, RoutedEventArgs e)
    {
        var folder = SelectFolder("생성할 기준 폴더 선택");
        if (folder != null)
        {
            CreateBasePath.Text = folder;
            ClearCreatePreview();
        }
    }

    private void PreviewRename_Click(object sender, RoutedEventArgs e)
    {
        TryAction(() =>
        {
            _renamePlan = FileOperationService.BuildRenamePlan(_targets, ReadRenameRule());
            RenamePreviewGrid.ItemsSource = _renamePlan;
            StatusText.Text = $"이름 변경 {_renamePlan.Count:N0}개를 확인했습니다. 미리보기에는 아직 실제 변경이 없습니다.";
        });
    }

    private void ExecuteRename_Click(object sender, RoutedEventArgs e)
    {
        TryAction(() =>
        {
            // The plan is rebuilt from the current inputs instead of reusing _renamePlan, so the
            // grid and the confirmation count always match what will actually run.
            var plan = FileOperationService.BuildRenamePlan(_targets, ReadRenameRule());
            RenamePreviewGrid.ItemsSource = plan;
            if (MessageBox.Show(this, $"{plan.Count:N0}개 항목의 이름을 미리보기대로 변경하시겠습니까?", "이름 변경 확인", MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes)
            {
                StatusText.Text = "이름 변경을 취소했습니다.";
                return;
            }

            FileOperationService.ExecuteRename(plan);
            // After a successful rename the target list is replaced by each item's TargetPath, so
            // later previews start from the new names.
            _targets.Clear();
            foreach (var item in plan)
                _targets.Add(item.TargetPath);
            _renamePlan = [];
            RenamePreviewGrid.ItemsSource = null;
            StatusText.Text = $"완료: {plan.Count:N0}개 항목의 이름을 변경했습니다.";
            MessageBox.Show(this, "이름 변경을 완료했습니다.", "완료", MessageBoxButton.OK, MessageBoxImage.Information);
        });
    }

    private void PreviewCreate_Click(object sender, RoutedEventArgs e)
    {
        TryAction(() =>
        {
            _createPlan = BuildCurrentCreatePlan();
            CreatePreviewGrid.ItemsSource = _createPlan;
            StatusText.Text = $"생성 예정 {_createPlan.Count:N0}개를 확인했습니다. 미리보기에는 아직 실제 생성이 없습니다.";
        });
    }

    private void ExecuteCreate_Click(object sender, RoutedEventArgs e)
    {
        TryAction(() =>
        {
            // Like rename, the plan is rebuilt at execution time from the current controls, not
            // taken from the last preview.
            var plan = BuildCurrentCreatePlan();
            CreatePreviewGrid.ItemsSource = plan;
            if (MessageBox.Show(this, $"{plan.Count:N0}개 항목을 미리보기대로 생성하시겠습니까?", "생성 확인", MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes)
            {
                StatusText.Text = "생성을 취소했습니다.";
                return;
            }

            FileOperationService.ExecuteCreate(plan);
            _createPlan = [];
            CreatePreviewGrid.ItemsSource = null;
            StatusText.Text = $"완료: {plan.Count:N0}개 항목을 생성했습니다.";
            MessageBox.Show(this, "파일·폴더 생성을 완료했습니다.", "완료", MessageBoxButton.OK, MessageBoxImage.Information);
        });
    }

    private IReadOnlyList<OperationItem> BuildCurrentCreatePlan()
    {
        // All three counts must be non-blank integers of 1 or more. For example, a depth of 0
        // throws before any plan is built.
        var rootCount = ParseRequiredPositive(CreateRootCount, "최상위 생성 개수");
        var depth = ParseRequiredPositive(CreateDepth, "폴더 깊이");
        var children = ParseRequiredPositive(CreateChildren, "폴더별 생성 개수");
        // Leaves are created as files only when the selected item's tag is "file". Any other tag,
        // or no selection, gives false.
        var createFile = GetTag(CreateLeafType) == "file";
        return FileOperationService.BuildCreatePlan(CreateBasePath.Text.Trim(), rootCount, depth, children, createFile, ReadCreateRule());
    }

    private NamingRule ReadRenameRule() => new()
    {
        Template = RenameTemplate.Text,
        BaseDate = RenameBaseDate.SelectedDate ?? DateTime.Today,
        DateStartOffset = ParseInt(RenameDateOffset, "날짜 시작 간격"),
        DateStepDays = ParseInt(RenameDateStep, "날짜 증감 간격"),
        DateFormat = RenameDateFormat.Text.Trim(),
        NumberStart = ParseInt(RenameNumberStart, "숫자 시작값"),
        NumberStep = ParseInt(RenameNumberStep, "숫자 증감값"),
        NumberDigits = ParseInt(RenameNumberDigits, "숫자 자리수"),
        Separator = GetTag(RenameSeparator)
    };

    private NamingRule ReadCreateRule() => new()
    {
        Template = CreateTemplate.Text,
        BaseDate = CreateBaseDate.SelectedDate ?? DateTime.Today,
        DateStartOffset = ParseInt(CreateDateOffset, "날짜 시작 간격"),
        DateStepDays = ParseInt(CreateDateStep, "날짜 증감 간격"),
        DateFormat = CreateDateFormat.Text.Trim(),
        NumberStart = ParseInt(CreateNumberStart, "숫자 시작값"),
        NumberStep = ParseInt(CreateNumberStep, "숫자 증감값"),
        NumberDigits = ParseInt(CreateNumberDigits, "숫자 자리수"),
        Separator = GetTag(CreateSeparator)
    };

    private static int ParseInt(TextBox box, string fieldName)
    {
        // Surrounding whitespace is trimmed. Non-numeric, blank, or out-of-range text throws with
        // the field name, and TryAction shows that message.
        if (!int.TryParse(box.Text.Trim(), out var value))
            throw new InvalidOperationException($"{fieldName}에 올바른 정수를 입력하세요.");
        return value;
    }

    private static int ParseRequiredPositive(TextBox box, string fieldName)
    {
        // Blank input gets its own "must be specified" message before ParseInt runs, so blank and
        // invalid numbers are reported differently.
        if (string.IsNullOrWhiteSpace(box.Text))
            throw new InvalidOperationException($"{fieldName}를 반드시 지정해야 합니다.");
        var value = ParseInt(box, fieldName);
        if (value <= 0) throw new InvalidOperationException($"{fieldName}는 1 이상이어야 합니다.");
        return value;
    }

    /// <summary>
    /// Returns an empty string when nothing is selected or the item has no tag.
    /// </summary>
    private static string GetTag(ComboBox box) => (box.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? string.Empty;

    private void AddTargets(IEnumerable<string> paths)
    {
        foreach (var rawPath in paths)
        {
            // Paths are made absolute and compared case-insensitively, so the same path added
            // twice, or with different casing, is listed once.
            var path = Path.GetFullPath(rawPath);
            if (!_targets.Contains(path, StringComparer.OrdinalIgnoreCase))
                _targets.Add(path);
        }
        // Any change to the targets makes the rename preview stale, so it is cleared.
        ClearRenamePreview();
        StatusText.Text = $"{_targets.Count:N0}개 대상을 선택했습니다.";
    }

    private string? SelectFolder(string description)
    {
        var dialog = new OpenFolderDialog { Title = description, Multiselect = false };
        // Returns null when the dialog is cancelled. Callers then leave their state unchanged.
        return dialog.ShowDialog(this) == true ? dialog.FolderName : null;
    }

    private void ClearRenamePreview()
    {
        _renamePlan = [];
        RenamePreviewGrid.ItemsSource = null;
    }

    private void ClearCreatePreview()
    {
        _createPlan = [];
        CreatePreviewGrid.ItemsSource = null;
    }

    private void TryAction(Action action)
    {
        // Every exception is caught here, including the validation errors from the Parse helpers
        // and any failure from FileOperationService. No action is retried.
        try { action(); }
        catch (Exception exception)
        {
            StatusText.Text = "오류: " + exception.Message;
            MessageBox.Show(this, exception.Message, "실행할 수 없음", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
}
