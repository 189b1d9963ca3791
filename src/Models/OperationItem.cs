/*
 * One planned rename or creation, with a kind string; creation items carry an empty SourcePath.
 */
namespace UpCreateFF.Models;

public sealed class OperationItem
{
    public required string SourcePath { get; init; }
    public required string TargetPath { get; init; }
    public required string Kind { get; init; }
    public string SourceName => Path.GetFileName(SourcePath);
    public string TargetName => Path.GetFileName(TargetPath);
}
