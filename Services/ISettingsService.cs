using KidsSafeDesktop.Models;

namespace KidsSafeDesktop.Services;

/// <summary>孩子设置（ChildSettings）与家长密码：全程序共用一份。</summary>
public interface ISettingsService
{
    ChildSettings Current { get; }
    bool HasPin { get; }
    Task LoadAsync();
    Task SaveAsync();
    /// <summary>Only changes Current; callers save afterwards.</summary>
    void SetPin(string pin);
    bool VerifyPin(string pin);
}
