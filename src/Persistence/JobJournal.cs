using System.Text.Json;

namespace Pelritor.Persistence;

public interface IJobJournal
{
    void Save(StoredJob job);

    /// <summary>The latest jobs, newest first.</summary>
    IReadOnlyList<StoredJob> ReadRecent(int max);

    /// <summary>Links a job to the one started to recover it; false when it has a link already or is gone.</summary>
    bool TryMarkRecoveryStarted(string jobId, string recoveryJobId);

    /// <summary>Raised with the job's id once a retry of it is linked, from any page.</summary>
    event EventHandler<string>? RecoveryStarted;
}

/// <summary>One JSON file a job in a folder of the data folder.</summary>
public sealed class JobJournal : IJobJournal
{
    private static readonly JsonSerializerOptions Json = new() { WriteIndented = true };
    private readonly string _folder;
    private readonly Lock _lock = new();

    /// <summary>
    /// Opened once at start: a job still queued or running then was cut off when the program
    /// last ended, and is marked interrupted.
    /// </summary>
    public JobJournal(string folder)
    {
        _folder = folder;
        foreach (var job in ReadAll().Where(job => job.State is "queued" or "running"))
        {
            job.State = "interrupted";
            Save(job);
        }
    }

    public void Save(StoredJob job)
    {
        lock (_lock)
        {
            Directory.CreateDirectory(_folder);
            var path = PathOf(job.Id);
            File.WriteAllText(path + ".tmp", JsonSerializer.Serialize(job, Json));
            File.Move(path + ".tmp", path, overwrite: true);
        }
    }

    public IReadOnlyList<StoredJob> ReadRecent(int max) =>
        ReadAll().OrderByDescending(job => job.UpdatedAt).Take(max).ToList();

    public event EventHandler<string>? RecoveryStarted;

    public bool TryMarkRecoveryStarted(string jobId, string recoveryJobId)
    {
        lock (_lock)
        {
            if (Read(PathOf(jobId)) is not { RecoveryJobId: null } job) return false;
            job.RecoveryJobId = recoveryJobId;
            Save(job);
        }
        RecoveryStarted?.Invoke(this, jobId);
        return true;
    }

    private string PathOf(string id) => Path.Combine(_folder, id + ".json");

    private List<StoredJob> ReadAll()
    {
        lock (_lock)
        {
            return Directory.Exists(_folder)
                ? Directory.EnumerateFiles(_folder, "*.json").Select(Read).OfType<StoredJob>().ToList()
                : [];
        }
    }

    private static StoredJob? Read(string path)
    {
        try
        {
            return JsonSerializer.Deserialize<StoredJob>(File.ReadAllText(path), Json);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException)
        {
            // A file that is gone or damaged is no job.
            return null;
        }
    }
}
