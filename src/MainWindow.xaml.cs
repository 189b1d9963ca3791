/*
 * Holds the window's shared state: the bound target path list and the most recently previewed
 * rename and create plans.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using UpCreateFF.Models;
using UpdaterLab.Licensing;

namespace UpCreateFF;

public partial class MainWindow : Window
{
    private readonly System.Collections.ObjectModel.ObservableCollection<string> _targets = [];
    private IReadOnlyList<OperationItem> _renamePlan = [];
    private IReadOnlyList<OperationItem> _createPlan = [];
}
