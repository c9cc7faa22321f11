using Avalonia;
using Avalonia.Headless;
using Pelritor.App;
using Pelritor.App.Tests;
using Pelritor.Core.Settings;
using SkiaSharp;

[assembly: AvaloniaTestApplication(typeof(TestApp))]
// The tests share one data folder, so they take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Pelritor.App.Tests;

/// <summary>The real App on the headless platform, with its data in a folder of its own.</summary>
public static class TestApp
{
    public static AppBuilder BuildAvaloniaApp()
    {
        UserDataStore.OverrideDirectory = Directory.CreateTempSubdirectory("hexfile-tests-").FullName;
        // Drawn with Skia, as the program is: the headless stand-in for drawing does not hit-test shapes.
        return AppBuilder.Configure<App>().UseSkia().UseHeadless(new AvaloniaHeadlessPlatformOptions { UseHeadlessDrawing = false });
    }
}

/// <summary>Files the tests make.</summary>
public static class TestFiles
{
    /// <summary>A small picture of one colour, written as PNG into the folder.</summary>
    public static string Picture(string folder, string name)
    {
        using var bitmap = new SKBitmap(16, 16);
        bitmap.Erase(SKColors.Teal);
        var path = Path.Combine(folder, name);
        using var data = bitmap.Encode(SKEncodedImageFormat.Png, 100);
        File.WriteAllBytes(path, data.ToArray());
        return path;
    }
}
