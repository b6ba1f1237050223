using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading;
using System.Threading.Tasks;
using KidsSafeDesktop.Models;

namespace KidsSafeDesktop.Services
{
    /// <summary>
    /// 实时同步（默认开启）。长轮询家长服务器的 /api/watch；一旦服务器配置版本
    /// 变化，立即拉取最新配置并应用。
    /// 拉取成功后触发 ConfigUpdated，窗口由此提示家长端的修改已生效。
    /// 仅在已配置并已登录服务器时工作；切换服务器/令牌后可 Stop() 再 Start() 重启循环。
    /// </summary>
    public class LiveSyncService : ILiveSyncService
    {
        private readonly ISettingsService _settings;
        private readonly IServerSyncService _sync;
        private CancellationTokenSource? _cts;
        private long _version;
        private int _updateCount;
        private string _status = "未启动";

        /// <summary>
        /// One shared client serves every poll; its 40-second timeout must stay longer than the
        /// server's watch wait, or each idle poll would fail.
        /// </summary>
        private static readonly HttpClient _http = new()
        {
            Timeout = TimeSpan.FromSeconds(40), // 大于服务器的 watch 等待
        };

        public LiveSyncService(ISettingsService settings, IServerSyncService sync)
        {
            _settings = settings;
            _sync = sync;
        }

        public bool IsRunning => _cts != null && !_cts.IsCancellationRequested;
        public string Status => _status;
        public event EventHandler<string>? ConfigUpdated;

        public void Start()
        {
            if (!IsConfigured(out var reason))
            {
                _status = reason;
                return;
            }
            // Configuration is checked first, so a running loop still gets its status overwritten
            // when settings become incomplete.
            if (IsRunning) return;        // 已在运行
            _cts = new CancellationTokenSource();
            var ct = _cts.Token;
            _ = Task.Run(() => LoopAsync(ct));
        }

        public void Stop()
        {
            try { _cts?.Cancel(); } catch { }
            // The loop keeps its own token, so dropping _cts here lets a later Start create a
            // fresh loop while the old one winds down.
            _cts = null;
            _status = "已停止";
        }

        private bool IsConfigured(out string reason)
        {
            reason = "未配置服务器";
            var s = _settings.Current;
            if (!s.ServerEnabled || string.IsNullOrWhiteSpace(s.ServerUrl)) return false;
            if (string.IsNullOrWhiteSpace(s.ServerToken)) { reason = "未登录家长服务器"; return false; }
            return true;
        }

        private async Task LoopAsync(CancellationToken ct)
        {
            var backoff = TimeSpan.FromSeconds(2);
            while (!ct.IsCancellationRequested)
            {
                try
                {
                    // Settings are re-read on every pass, so a changed server or token takes
                    // effect without a restart; unconfigured waits 5 seconds and does not grow the
                    // backoff.
                    if (!IsConfigured(out var reason)) { _status = reason; await Task.Delay(TimeSpan.FromSeconds(5), ct); continue; }

                    var baseUrl = Normalize(_settings.Current.ServerUrl);
                    var token = _settings.Current.ServerToken;
                    // since carries the last applied version, letting the server hold the request
                    // until something newer exists; it starts at 0.
                    var url = $"{baseUrl}/api/watch?token={Uri.EscapeDataString(token!)}&since={_version}";

                    using var resp = await _http.GetAsync(url, ct);
                    if (resp.StatusCode == HttpStatusCode.Unauthorized)
                    { _status = "令牌失效，请在家长面板重新登录"; await Task.Delay(TimeSpan.FromSeconds(10), ct); continue; }
                    // 204 is a success code, so it passes this check and is handled next as an
                    // immediate reconnect with no backoff reset.
                    if (!resp.IsSuccessStatusCode)
                        throw new Exception("HTTP " + (int)resp.StatusCode);
                    if (resp.StatusCode == HttpStatusCode.NoContent) continue; // 204，立即重连

                    var data = await resp.Content.ReadFromJsonAsync<WatchResp>(cancellationToken: ct);
                    if (data == null) throw new Exception("响应为空");

                    backoff = TimeSpan.FromSeconds(2); // 健康后重置退避
                    // The version is recorded only after a successful pull, so a failed pull is
                    // retried on the next pass.
                    if (data.changed && data.version != _version)
                    {
                        var ok = await _sync.PullAsync();
                        if (ok) { _version = data.version; _updateCount++; }
                        _status = ok
                            ? $"已连接 · 已更新 {_updateCount} 次（{DateTime.Now:HH:mm:ss}）"
                            : "已连接 · 拉取失败：" + _sync.Status;
                        if (ok) ConfigUpdated?.Invoke(this, "家长端的配置已更新并生效");
                        else await Task.Delay(backoff, ct);
                    }
                    else
                    {
                        _status = _updateCount == 0 ? "已连接" : $"已连接 · 已更新 {_updateCount} 次";
                    }
                }
                catch (OperationCanceledException) when (ct.IsCancellationRequested)
                {
                    break;
                }
                catch (Exception ex)
                {
                    _status = "重连中…（" + Short(ex.Message) + "）";
                    try { await Task.Delay(backoff, ct); } catch { break; }
                    // Backoff doubles after each failure, capped at 30 seconds: 2, 4, 8, 16, 30,
                    // 30.
                    backoff = TimeSpan.FromSeconds(Math.Min(30, backoff.TotalSeconds * 2));
                }
            }
        }

        /// <summary>
        /// Keeps error text to 40 characters plus an ellipsis in the status line.
        /// </summary>
        private static string Short(string s) => s.Length > 40 ? s[..40] + "…" : s;

        private static string? Normalize(string? raw)
        {
            if (string.IsNullOrWhiteSpace(raw)) return null;
            var u = raw.Trim();
            if (!u.StartsWith("http://", StringComparison.OrdinalIgnoreCase) &&
                !u.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                u = "http://" + u;
            return u.TrimEnd('/');
        }

        private class WatchResp
        {
            public bool ok { get; set; }
            public long version { get; set; }
            public bool changed { get; set; }
        }
    }
}
