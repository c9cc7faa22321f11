/*
 * Declares two enums, and each defaults to its first member, value zero.
 */
namespace Pelritor.App.Services;

public enum UpdateLevel
{
    Optional,
    Recommended,
    Required
}

public enum UpdateStep
{
    Idle,
    Downloading,
    Installing,
    Failed,
    Cancelled,
    ManualOnly
}
