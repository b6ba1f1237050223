using KidsSafeDesktop.Services;

namespace KidsSafeDesktop.ViewModels;

/// <summary>
/// Gate shown before the parent dashboard; with no PIN set, any submit lets the parent in.
/// </summary>
public class ParentGateViewModel : BaseViewModel
{
    private bool _hasPin;
    private string _pin = string.Empty;
    private string _errorMessage = string.Empty;
    private bool _showError;

    public bool HasPin
    {
        get => _hasPin;
        set => SetProperty(ref _hasPin, value);
    }

    public string Pin
    {
        get => _pin;
        set => SetProperty(ref _pin, value);
    }

    public string ErrorMessage
    {
        get => _errorMessage;
        set
        {
            // Showing the error follows the message, so clearing the text also hides it.
            if (SetProperty(ref _errorMessage, value))
                ShowError = !string.IsNullOrEmpty(value);
        }
    }

    public bool ShowError
    {
        get => _showError;
        set => SetProperty(ref _showError, value);
    }

    public event EventHandler? Success;

    public void Init()
    {
        HasPin = ServiceProvider.Get<ISettingsService>().HasPin;
        Pin = string.Empty;
        ErrorMessage = string.Empty;
    }

    public bool TrySubmit()
    {
        var settings = ServiceProvider.Get<ISettingsService>();

        // With no PIN set, any input passes so a parent can reach the dashboard to create one.
        if (!settings.HasPin)
        {
            Success?.Invoke(this, EventArgs.Empty);
            return true;
        }

        if (settings.VerifyPin(Pin))
        {
            ErrorMessage = string.Empty;
            Success?.Invoke(this, EventArgs.Empty);
            return true;
        }

        // A wrong PIN keeps the typed text and only shows the message.
        ErrorMessage = "密码不对，再试一次";
        return false;
    }
}
