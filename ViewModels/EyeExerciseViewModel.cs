using KidsSafeDesktop.Helpers;
using KidsSafeDesktop.Models;

namespace KidsSafeDesktop.ViewModels;

/// <summary>
/// Voice-guided routine that steps through EyeExerciseData.Steps on a timer driven by Tick; after
/// the last step it switches to a finished state and stays there until Start runs again.
/// </summary>
public class EyeExerciseViewModel : BaseViewModel
{
    private readonly List<EyeExerciseStep> _steps = EyeExerciseData.Steps;
    private int _index;
    private float _timeLeft;
    private bool _playing;
    private bool _finished;

    public int TotalSteps => _steps.Count;
    public string StepName => _finished ? "完成啦" : Current.Name;
    public string StepEmoji => _finished ? "🌟" : Current.Emoji;
    public string StepInstruction => _finished ? "眼睛操做完啦，记得平时多看看远处哦！" : Current.Instruction;
    public int StepIndex => _index + 1;
    public string StepLabel => $"第 {StepIndex} 节 / 共 {TotalSteps} 节";
    /// <summary>
    /// Rounds the remaining time up, so 2.1 seconds left shows as 3; a negative overshoot from a
    /// large tick shows as 0.
    /// </summary>
    public string TimeText => $"⏱ {Math.Max(0, (int)Math.Ceiling(_timeLeft))} 秒";
    public double Progress
    {
        get
        {
            var total = Current.Seconds;
            // Clamped to 0..1 so the overshoot past zero can't push the bar beyond full; a step of
            // 0 seconds reports 0 instead of dividing by zero.
            return total > 0 ? Math.Max(0, Math.Min(1, 1 - _timeLeft / total)) : 0;
        }
    }

    public bool IsPlaying
    {
        get => _playing;
        private set => SetProperty(ref _playing, value);
    }

    public bool IsFinished
    {
        get => _finished;
        private set { if (SetProperty(ref _finished, value)) OnPropertyChanged(nameof(NotFinished)); }
    }

    public bool NotFinished => !_finished;

    /// <summary>
    /// Past the end, this falls back to the last step so the bindings and Progress never index out
    /// of range once finished.
    /// </summary>
    private EyeExerciseStep Current => _index < _steps.Count ? _steps[_index] : _steps[^1];

    public void Start()
    {
        _index = 0;
        IsFinished = false;
        LoadStep(speak: true);
        IsPlaying = true;
    }

    private void LoadStep(bool speak)
    {
        // Next and Tick move the index past the last step; this is the only place that turns that
        // into Finish.
        if (_index >= _steps.Count)
        {
            Finish();
            return;
        }

        _timeLeft = Current.Seconds;
        OnPropertyChanged(nameof(StepName));
        OnPropertyChanged(nameof(StepEmoji));
        OnPropertyChanged(nameof(StepInstruction));
        OnPropertyChanged(nameof(StepIndex));
        OnPropertyChanged(nameof(StepLabel));
        OnPropertyChanged(nameof(TimeText));
        OnPropertyChanged(nameof(Progress));

        if (speak)
        {
            Tts.SpeakAsync($"第{StepIndex}节，{Current.Name}。{Current.Instruction}", "zh");
        }
    }

    public void Tick(float dt)
    {
        if (!_playing || _finished) return;
        _timeLeft -= dt;

        // Any leftover negative time is dropped, because the next step starts from its full
        // duration.
        if (_timeLeft <= 0)
        {
            _index++;
            LoadStep(speak: true);
        }
        else
        {
            OnPropertyChanged(nameof(TimeText));
            OnPropertyChanged(nameof(Progress));
        }
    }

    public void TogglePlay()
    {
        // Once finished, play, previous and next all restart from the first step.
        if (_finished)
        {
            Start();
            return;
        }

        IsPlaying = !_playing;
        if (_playing)
        {
            Tts.SpeakAsync(Current.Instruction, "zh");
        }
    }

    public void Prev()
    {
        if (_finished)
        {
            Start();
            return;
        }

        // On the first step this replays the same step from its full duration.
        if (_index > 0) _index--;
        LoadStep(speak: true);
        IsPlaying = true;
    }

    public void Next()
    {
        if (_finished)
        {
            Start();
            return;
        }

        _index++;
        LoadStep(speak: true);
        IsPlaying = true;
    }

    public void Restart() => Start();

    private void Finish()
    {
        IsFinished = true;
        IsPlaying = false;
        OnPropertyChanged(nameof(StepName));
        OnPropertyChanged(nameof(StepEmoji));
        OnPropertyChanged(nameof(StepInstruction));
        Tts.SpeakAsync("眼睛操做完啦，记得平时多看看远处哦", "zh");
    }
}
