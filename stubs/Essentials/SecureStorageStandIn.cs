// Stand-in for MAUI Essentials' SecureStorage on Windows (which encrypts per user): keeps the
// values in secure_storage.json in the data folder. No encryption: the host's key store is not here.
using System.Text.Json;

namespace KidsSafeDesktop.Stubs;

internal sealed class SecureStorageStandIn(string file) : ISecureStorage
{
    private readonly object _gate = new();

    private Dictionary<string, string> Load() =>
        File.Exists(file) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file)) ?? new() : new();

    private void Save(Dictionary<string, string> values) => File.WriteAllText(file, JsonSerializer.Serialize(values));

    public Task<string?> GetAsync(string key)
    {
        lock (_gate) return Task.FromResult(Load().TryGetValue(key, out var v) ? v : null);
    }

    public Task SetAsync(string key, string value)
    {
        lock (_gate) { var all = Load(); all[key] = value; Save(all); }
        return Task.CompletedTask;
    }

    public bool Remove(string key)
    {
        lock (_gate) { var all = Load(); bool had = all.Remove(key); Save(all); return had; }
    }

    public void RemoveAll()
    {
        lock (_gate) Save(new());
    }
}
