/*
 * A stored on/off flag looked up by Key, with a separate PreviewOnly marker and UpdatedBy text.
 */
namespace GarreLor.Domain.Entities;

public class RuntimeFeatureFlag : BaseEntity
{
    public string Key { get; set; } = string.Empty;
    public bool IsEnabled { get; set; }
    public bool PreviewOnly { get; set; }
    public string? UpdatedBy { get; set; }
}
