/*
 * Declares an interface whose implementers must supply two get-only string properties.
 */
namespace Pelritor.App.ViewModels;

public interface IChoice
{
    string Label { get; }
    string Detail { get; }
}
