/*
 * Declares one enum; its default value, zero, is NotInstalled.
 */
namespace Pelritor.App.Services;

public enum EnginePackageStatus
{
    NotInstalled,
    Queued,
    Downloading,
    Unpacking,
    Installed,
    Failed,
    OwnCopy
}
