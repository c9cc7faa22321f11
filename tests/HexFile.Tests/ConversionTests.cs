/*
 * Runs whole conversions through the app's ConversionService on PNG, text and WAV files that are
 * generated into a fresh temporary folder for each test instance. Each test takes a built-in
 * preset from the shared UserDataStore, cloning it before any change, and starts a job. It waits
 * for the job's Completion task and drains the Avalonia UI dispatcher before checking the output
 * with SkiaSharp, PdfSharp, LibTiff or ZipArchive. Further tests cover name conflicts,
 * cancellation, a missing engine, the job journal and how the converter is chosen. Services come
 * from AppHost and are shared, so tests that change settings restore them in finally blocks.
 */
using System.IO.Compression;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using BitMiracle.LibTiff.Classic;
using Pelritor.App.Services;
using Pelritor.App.ViewModels;
using Pelritor.Core.Conversion;
using Pelritor.Core.Formats;
using Pelritor.Core.Presets;
using Pelritor.Core.Settings;
using Pelritor.Engines.Infrastructure;
using Pelritor.Persistence;
using PdfSharp.Pdf.IO;
using SkiaSharp;

namespace Pelritor.App.Tests;

/// <summary>Conversions as the program runs them, on files made here.</summary>
public class ConversionTests
{
    /// <summary>
    /// Sources are written here, and outputs without an explicit destination land beside them, as
    /// the assertions on paths such as a.pdf show.
    /// </summary>
    private readonly string _folder = Directory.CreateTempSubdirectory("hexfile-conversion-").FullName;

    /// <summary>
    /// The ! assumes the built-in id exists. The returned preset is the shared instance, so tests
    /// call Clone before they edit it.
    /// </summary>
    private static Preset BuiltIn(string id) => AppHost.Get<UserDataStore>().FindPreset(id)!;

    private static async Task<JobViewModel> Convert(IReadOnlyList<string> sources, Preset preset, string? destination = null)
    {
        var view = AppHost.Get<ConversionService>().Start(sources, preset, destination);
        // WaitAsync throws a TimeoutException after three minutes instead of hanging the test run.
        await view.Job.Completion.WaitAsync(TimeSpan.FromMinutes(3));
        // Runs the work queued for the UI thread so that view-model properties such as Progress,
        // CanOpenFolder and StatusText are current before the assertions read them.
        Dispatcher.UIThread.RunJobs();
        return view;
    }

    private string Picture(string name, int size = 64)
    {
        using var bitmap = new SKBitmap(size, size);
        // Seeding with size makes pictures of the same size identical from run to run.
        var random = new Random(size);
        for (var y = 0; y < size; y++)
        for (var x = 0; x < size; x++)
            bitmap.SetPixel(x, y, new SKColor((byte)random.Next(256), (byte)(x * 4), (byte)(y * 4)));
        var path = Path.Combine(_folder, name);
        using var data = bitmap.Encode(SKEncodedImageFormat.Png, 100);
        File.WriteAllBytes(path, data.ToArray());
        return path;
    }

    private string Text(string name, string text)
    {
        var path = Path.Combine(_folder, name);
        File.WriteAllText(path, text);
        return path;
    }

    private string Wave(string name)
    {
        // One second of a 440 Hz tone, 8 kHz mono 16 bit.
        var samples = Enumerable.Range(0, 8000).Select(i => (short)(Math.Sin(i * 2 * Math.PI * 440 / 8000) * 8000)).ToArray();
        var path = Path.Combine(_folder, name);
        using var writer = new BinaryWriter(File.Create(path));
        // The u8 literals are written as raw bytes, whereas the string overload would add a length
        // prefix. The RIFF size is 36 plus the data bytes: 36 + 8000 × 2 = 16036.
        writer.Write("RIFF"u8); writer.Write(36 + samples.Length * 2); writer.Write("WAVEfmt "u8);
        // fmt chunk: size 16, PCM format 1, one channel, 8000 samples per second, and a byte rate
        // of 16000 = 8000 × 1 channel × 2 bytes.
        writer.Write(16); writer.Write((short)1); writer.Write((short)1); writer.Write(8000); writer.Write(16000);
        // Block align 2 bytes and 16 bits per sample, then the data chunk of 16000 bytes.
        // BinaryWriter writes little-endian, as WAV expects.
        writer.Write((short)2); writer.Write((short)16); writer.Write("data"u8); writer.Write(samples.Length * 2);
        foreach (var sample in samples) writer.Write(sample);
        return path;
    }

    [AvaloniaFact]
    public async Task APictureBecomesAJpegAtThePresetsQuality()
    {
        // At 256 pixels the noisy picture is large enough that quality 95 and quality 20 give
        // clearly different sizes.
        var source = Picture("photo.png", 256);
        var fine = BuiltIn("to-jpg").Clone();
        fine.Quality = 95;
        var coarse = BuiltIn("to-jpg").Clone();
        coarse.Quality = 20;

        // Separate destination folders let both outputs keep the name photo.jpg without a name
        // conflict.
        var first = await Convert([source], fine, Path.Combine(_folder, "fine"));
        var second = await Convert([source], coarse, Path.Combine(_folder, "coarse"));

        var fineOutput = Path.Combine(_folder, "fine", "photo.jpg");
        var coarseOutput = Path.Combine(_folder, "coarse", "photo.jpg");
        Assert.Equal(JobState.Completed, first.Job.State);
        Assert.Equal(100, first.Progress);
        Assert.True(first.CanOpenFolder);
        // Checks the encoded format by decoding the file, not by trusting the extension.
        Assert.Equal(SKEncodedImageFormat.Jpeg, SKCodec.Create(fineOutput).EncodedFormat);
        Assert.Equal(256, SKBitmap.Decode(coarseOutput).Width);
        Assert.True(new FileInfo(coarseOutput).Length < new FileInfo(fineOutput).Length);
        Assert.Equal(JobState.Completed, second.Job.State);
    }

    [AvaloniaFact]
    public async Task TwoPicturesMergeIntoOnePdf()
    {
        var view = await Convert([Picture("a.png"), Picture("b.png", 32)], BuiltIn("to-pdf-merged"));

        Assert.Equal(JobState.Completed, view.Job.State);
        // The merged PDF is named after the first source, a.png, and each picture becomes one
        // page.
        using var pdf = PdfReader.Open(Path.Combine(_folder, "a.pdf"), PdfDocumentOpenMode.Import);
        Assert.Equal(2, pdf.PageCount);
    }

    [AvaloniaFact]
    public async Task TwoPicturesBecomeOneMultiPageTiff()
    {
        await Convert([Picture("first.png"), Picture("second.png", 48)], BuiltIn("to-tiff-multipage"));

        // Like the PDF, the multi-page TIFF takes the first source's name.
        using var tiff = Tiff.Open(Path.Combine(_folder, "first.tiff"), "r");
        Assert.Equal(2, tiff.NumberOfDirectories());
        // Directories are numbered from zero, so 1 is the second page; a width of 48 shows that
        // the pages keep the source order.
        tiff.SetDirectory(1);
        Assert.Equal(48, tiff.GetField(TiffTag.IMAGEWIDTH)[0].ToInt());
    }

    [AvaloniaFact]
    public async Task AFolderAndAFileGoIntoOneZip()
    {
        var inner = Directory.CreateDirectory(Path.Combine(_folder, "album")).FullName;
        // Path.Combine returns the second argument when it is already rooted, so this writes
        // inside album.
        Text(Path.Combine(inner, "inside.txt"), "inside");
        var file = Text("notes.txt", "notes");

        await Convert([inner, file], BuiltIn("to-zip"));

        // The archive is named after the first source, the folder. The folder keeps its name as an
        // entry prefix with its own directory entry, and the loose file sits at the root.
        using var zip = ZipFile.OpenRead(Path.Combine(_folder, "album.zip"));
        Assert.Equal(["album/", "album/inside.txt", "notes.txt"], zip.Entries.Select(entry => entry.FullName).Order());
    }

    [AvaloniaFact]
    public async Task AWaveBecomesAnMp3ThroughFfmpeg()
    {
        var view = await Convert([Wave("tone.wav")], BuiltIn("to-mp3"));

        Assert.Equal(JobState.Completed, view.Job.State);
        var bytes = File.ReadAllBytes(Path.Combine(_folder, "tone.mp3"));
        // An MP3 starts either with an ID3 tag or with a frame whose first sync byte is 0xFF.
        Assert.True(bytes.AsSpan().StartsWith("ID3"u8) || bytes[0] == 0xFF);
    }

    [AvaloniaFact]
    public async Task MarkdownBecomesAWordDocumentThroughPandoc()
    {
        var view = await Convert([Text("readme.md", "# Title\n\nHello from **Markdown**.")], BuiltIn("to-docx"));

        Assert.Equal(JobState.Completed, view.Job.State);
        using var docx = ZipFile.OpenRead(Path.Combine(_folder, "readme.docx"));
        // A .docx file is a zip archive whose body text is in word/document.xml.
        using var body = new StreamReader(docx.GetEntry("word/document.xml")!.Open());
        Assert.Contains("Hello from", body.ReadToEnd());
    }

    [AvaloniaFact]
    public async Task AnOfficeDocumentBecomesAPdfThroughLibreOffice()
    {
        // The verbatim string keeps the backslashes of the RTF control words.
        var view = await Convert([Text("letter.rtf", @"{\rtf1\ansi Dear reader,\par Hello from RTF.\par}")], BuiltIn("to-pdf"));

        // Passing ErrorMessage as the message shows the job's error when the assertion fails.
        Assert.True(JobState.Completed == view.Job.State, view.ErrorMessage);
        using var pdf = PdfReader.Open(Path.Combine(_folder, "letter.pdf"), PdfDocumentOpenMode.Import);
        Assert.Equal(1, pdf.PageCount);
    }

    [AvaloniaFact]
    public async Task ANameInUseIsRenamedOrSkippedAsThePresetSays()
    {
        var source = Picture("taken.png");
        // A file already called taken.jpg forces a name conflict for both runs.
        var existing = Text("taken.jpg", "already here");
        var skip = BuiltIn("to-jpg").Clone();
        skip.Output.Conflict = ConflictPolicy.Skip;

        var renamed = await Convert([source], BuiltIn("to-jpg"));
        var skipped = await Convert([source], skip);

        Assert.Equal("done", renamed.Job.Files.Single().State);
        // The built-in preset's default policy renames, adding " (2)" before the extension.
        Assert.Equal(Path.Combine(_folder, "taken (2).jpg"), renamed.Job.Files.Single().OutputPath);
        Assert.Equal("skipped", skipped.Job.Files.Single().State);
        Assert.Equal("already here", File.ReadAllText(existing));
        // Neither run leaves a file matching *.partial* behind.
        Assert.Empty(Directory.GetFiles(_folder, "*.partial*"));
    }

    [AvaloniaFact]
    public async Task CancellingAJobLeavesWhatIsNotDonePending()
    {
        // The 2500-pixel picture keeps the first file busy long enough for the cancel to arrive
        // before the others start.
        string[] sources = [Picture("big.png", 2500), Picture("next.png"), Picture("last.png")];
        var view = AppHost.Get<ConversionService>().Start(sources, BuiltIn("to-png"), Path.Combine(_folder, "out"));
        view.Job.Changed += (_, _) =>
        {
            // Cancels as soon as the first file has finished, so the other two are never
            // converted.
            if (view.Job.Finished == 1) view.Cancel();
        };
        await view.Job.Completion.WaitAsync(TimeSpan.FromMinutes(1));
        Dispatcher.UIThread.RunJobs();

        Assert.Equal(JobState.Cancelled, view.Job.State);
        Assert.Equal(["big.png"], Directory.GetFiles(Path.Combine(_folder, "out")).Select(Path.GetFileName));
        var stored = AppHost.Get<IJobJournal>().ReadRecent(50).Single(job => job.Id == view.Job.Id);
        Assert.Equal("cancelled", stored.State);
        // The journal records the two untouched sources as pending, in their original order.
        Assert.Equal(sources[1..], stored.PendingSources);
        Assert.Equal("Cancelled", view.StatusText);
    }

    [AvaloniaFact]
    public async Task AConversionWhoseEngineIsMissingFailsWithItsError()
    {
        var path = Environment.GetEnvironmentVariable("PATH");
        // PATH is pointed at the empty temporary folder so that ffmpeg cannot be found.
        Environment.SetEnvironmentVariable("PATH", _folder);
        // Called after each PATH change here, both before the run and after restoring PATH.
        EngineEnvironment.ForgetSystemCopies();
        try
        {
            var view = await Convert([Wave("silent.wav")], BuiltIn("to-mp3"));

            Assert.Equal(JobState.Failed, view.Job.State);
            Assert.Equal("errors.engine_missing.ffmpeg", view.Job.Files.Single().ErrorKey);
            Assert.True(view.HasError);
            Assert.Contains("FFmpeg is not installed", view.ErrorMessage);
        }
        finally
        {
            Environment.SetEnvironmentVariable("PATH", path);
            EngineEnvironment.ForgetSystemCopies();
        }
    }

    [AvaloniaFact]
    public async Task TheJournalKeepsEachJobAndItsRecovery()
    {
        // unknown.xyz has no converter, so the job ends as failed while kept.png is still
        // converted.
        var view = await Convert([Picture("kept.png"), Text("unknown.xyz", "?")], BuiltIn("to-png"), Path.Combine(_folder, "kept"));

        var journal = AppHost.Get<IJobJournal>();
        // ReadRecent(1) returns the newest stored job, which is the job just run.
        var stored = journal.ReadRecent(1).Single();
        Assert.Equal(view.Job.Id, stored.Id);
        Assert.Equal("failed", stored.State);
        Assert.Equal("Pictures to PNG", stored.PresetName);
        Assert.Equal([Path.Combine(_folder, "kept", "kept.png")], stored.Outputs);
        Assert.Equal("errors.unsupported", stored.Files.Single(file => file.State == "failed").ErrorKey);
        Assert.Equal([Path.Combine(_folder, "unknown.xyz")], stored.PendingSources);

        // A recovery can be marked only once: the second call returns false and the first id
        // stays.
        Assert.True(journal.TryMarkRecoveryStarted(stored.Id, "retry-1"));
        Assert.False(journal.TryMarkRecoveryStarted(stored.Id, "retry-2"));
        Assert.Equal("retry-1", journal.ReadRecent(1).Single().RecoveryJobId);
    }

    /// <summary>
    /// A plain Fact, since only the journal's files are used and no UI is needed.
    /// </summary>
    [Fact]
    public void AJobStillRunningWhenTheProgramEndedIsInterrupted()
    {
        var folder = Path.Combine(_folder, "journal");
        // Separate JobJournal instances on one folder act like restarts; a job saved as running is
        // read back as interrupted.
        new JobJournal(folder).Save(new StoredJob { Id = "cut-off", State = "running", UpdatedAt = DateTimeOffset.Now });
        new JobJournal(folder).Save(new StoredJob { Id = "ended", State = "completed", UpdatedAt = DateTimeOffset.Now.AddMinutes(-1) });

        var jobs = new JobJournal(folder).ReadRecent(10);

        // Jobs come back newest first: cut-off was saved at the current time, ended one minute
        // earlier.
        Assert.Equal(["cut-off", "ended"], jobs.Select(job => job.Id));
        Assert.Equal(["interrupted", "completed"], jobs.Select(job => job.State));
    }

    [AvaloniaFact]
    public void OfficeFilesAreNotOfferedARecipeThatMergesThem()
    {
        var items = AppHost.Get<RadialController>().ItemsFor(["first.odt", "second.odt"]);

        Assert.Contains(items, item => item.Id == "to-pdf");
        // The merging PDF recipe is offered for pictures but not for office files.
        Assert.DoesNotContain(items, item => item.Id == "to-pdf-merged");
    }

    [AvaloniaFact]
    public void ThePriorityOrderAndTheLibreOfficeSwitchesChooseTheConverter()
    {
        var catalog = AppHost.Get<ConverterCatalog>();
        var settings = AppHost.Get<UserDataStore>().Settings;
        FileFormat?[] document = [FormatRegistry.DetectFile("report.odt")];
        var toWord = BuiltIn("to-docx");
        try
        {
            // With the default priority, pandoc converts .odt to Word.
            Assert.Equal("pandoc", catalog.For(document, toWord)?.Id);
            settings.EnginePriority = ["libreoffice", "pandoc"];
            // Putting libreoffice first in EnginePriority switches the choice to it.
            Assert.Equal("libreoffice", catalog.For(document, toWord)?.Id);
            settings.LibreOfficeForDocuments = false;
            // Turning the LibreOffice switch off falls back to pandoc and, with no other
            // converter, leaves .odt to PDF with none.
            Assert.Equal("pandoc", catalog.For(document, toWord)?.Id);
            Assert.Null(catalog.For([FormatRegistry.DetectFile("report.odt")], BuiltIn("to-pdf")));
        }
        finally
        {
            // The settings are shared through AppHost, so they are reset for the tests that
            // follow.
            settings.EnginePriority = [];
            settings.LibreOfficeForDocuments = true;
        }
    }
}
