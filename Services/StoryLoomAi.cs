using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using KidsSafeDesktop.Models;

namespace KidsSafeDesktop.Services;

/// <summary>
/// 编故事的大模型：设置存在 Preferences，API Key 只写本机安全存储；
/// 调用 OpenAI 兼容的 chat/completions，回复交给 StoryLoomEngine.ParseAiJson。
/// </summary>
public static class StoryLoomAi
{
    private const string EnabledKey = "loom_ai_enabled", BaseKey = "loom_ai_base", ModelKey = "loom_ai_model", SecretKey = "loom_ai_key";
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(60) };

    public static bool Enabled => Preferences.Default.Get(EnabledKey, false);
    public static string BaseUrl => Preferences.Default.Get(BaseKey, "");
    public static string Model => Preferences.Default.Get(ModelKey, "");

    public static async Task<string> GetKeyAsync() => await SecureStorage.Default.GetAsync(SecretKey) ?? "";

    public static async Task SaveAsync(bool enabled, string baseUrl, string model, string key)
    {
        Preferences.Default.Set(EnabledKey, enabled);
        Preferences.Default.Set(BaseKey, baseUrl.Trim());
        Preferences.Default.Set(ModelKey, model.Trim());
        if (string.IsNullOrWhiteSpace(key)) SecureStorage.Default.Remove(SecretKey);
        else await SecureStorage.Default.SetAsync(SecretKey, key.Trim());
    }

    /// <summary>开启且填了地址和模型才走大模型，否则用内置模板。</summary>
    public static Task<bool> ReadyAsync() => Task.FromResult(Enabled && BaseUrl.Length > 0 && Model.Length > 0);

    public static async Task<(LoomStory? Story, string? Error)> GenerateAsync(LoomIdea idea, string? wish)
    {
        try
        {
            string reply = await ChatAsync(StoryLoomEngine.BuildAiMessages(idea, wish));
            return (StoryLoomEngine.ParseAiJson(reply), null);
        }
        catch (Exception ex)
        {
            return (null, ex.Message);
        }
    }

    public static async Task<(bool ok, string msg)> TestAsync()
    {
        if (BaseUrl.Length == 0 || Model.Length == 0) return (false, "请先填写接口地址和模型名称");
        try
        {
            string reply = await ChatAsync(new() { ("user", "你好，请回复一个字：好") });
            return (true, "连接成功 ✅ " + Model + "：" + (reply.Length > 20 ? reply[..20] : reply));
        }
        catch (Exception ex)
        {
            return (false, "连接失败 ❌ " + ex.Message);
        }
    }

    private static async Task<string> ChatAsync(List<(string role, string content)> messages)
    {
        var body = JsonSerializer.Serialize(new
        {
            model = Model,
            temperature = 0.8,
            messages = messages.Select(m => new { m.role, m.content })
        });
        using var req = new HttpRequestMessage(HttpMethod.Post, BaseUrl.TrimEnd('/') + "/chat/completions")
        {
            Content = new StringContent(body, Encoding.UTF8, "application/json")
        };
        string key = await GetKeyAsync();
        if (key.Length > 0) req.Headers.Authorization = new AuthenticationHeaderValue("Bearer", key);
        using var resp = await Http.SendAsync(req);
        string text = await resp.Content.ReadAsStringAsync();
        if (!resp.IsSuccessStatusCode) throw new HttpRequestException($"HTTP {(int)resp.StatusCode}");
        using var doc = JsonDocument.Parse(text);
        return doc.RootElement.GetProperty("choices")[0].GetProperty("message").GetProperty("content").GetString() ?? "";
    }
}
