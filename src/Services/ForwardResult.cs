/*
 * Declares one enum; its default value, zero, is Delivered.
 */
namespace Pelritor.App.Services;

public enum ForwardResult
{
    Delivered,
    NoAnswer,
    AccessDenied
}
