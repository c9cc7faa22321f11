using Pelritor.Core.Conversion;
using Pelritor.Core.Formats;
using Pelritor.Core.Models;
using Pelritor.Core.Presets;
using Pelritor.Core.Settings;
using Pelritor.Engines.Infrastructure;

namespace Pelritor.Engines.Media;

/// <summary>Video to MP4 and sound, or the sound of a video, to MP3, through FFmpeg.</summary>
public sealed class FfmpegConverter(UserDataStore store) : IConverter
{
    public string Id => "ffmpeg";

    public bool Accepts(FileFormat? source, Preset preset) => (source?.Category, preset.TargetFormat) switch
    {
        (FormatCategory.Video, "mp4") => true,
        (FormatCategory.Video or FormatCategory.Audio, "mp3") => true,
        _ => false
    };

    public EngineStatus Status() => EngineStatus.Engine(Program());

    public Task ConvertAsync(ConversionRequest request, CancellationToken cancellationToken)
    {
        var program = Program() ?? throw new ConversionException("errors.engine_missing.ffmpeg");
        // Quality 100 is the best the codec offers: CRF 18 for video, VBR level 0 for MP3; 1 is
        // the smallest, CRF 35 and level 9.
        var quality = Math.Clamp(request.Preset.Quality, 1, 100);
        string[] codec = request.Preset.TargetFormat == "mp4"
            ? ["-c:v", "libx264", "-crf", $"{Math.Round(35 - (quality - 1) * 17d / 99)}", "-pix_fmt", "yuv420p",
               "-c:a", "aac", "-b:a", "160k", "-movflags", "+faststart"]
            : ["-vn", "-c:a", "libmp3lame", "-q:a", $"{Math.Round((100 - quality) * 9d / 99)}"];
        return EngineProcess.RunAsync(program,
            ["-nostdin", "-hide_banner", "-loglevel", "error", "-y", "-i", request.Sources[0], .. codec, request.Output],
            cancellationToken);
    }

    private string? Program() => EngineEnvironment.FindProgram(Id, "ffmpeg", store.Settings.EngineOwnCopies);
}
