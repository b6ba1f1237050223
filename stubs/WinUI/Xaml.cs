// Stand-in for the WinUI 3 (Microsoft.UI.Xaml, Microsoft.UI.Windowing) types this program names:
// the Application object, the platform Window with its Content and AppWindow presenter, and the
// few elements NativeEyeCare builds its tint overlay from (Grid, Rectangle, SolidColorBrush).
// They hold state only; nothing is drawn.
using Microsoft.UI.Dispatching;
using Microsoft.UI.Windowing;

namespace Microsoft.UI.Xaml
{
    public enum Visibility
    {
        Visible,
        Collapsed,
    }

    public enum HorizontalAlignment
    {
        Left,
        Center,
        Right,
        Stretch,
    }

    public enum VerticalAlignment
    {
        Top,
        Center,
        Bottom,
        Stretch,
    }

    public class UIElement
    {
        public Visibility Visibility { get; set; }
        public double Opacity { get; set; } = 1;
        public bool IsHitTestVisible { get; set; } = true;
    }

    public class FrameworkElement : UIElement
    {
        public HorizontalAlignment HorizontalAlignment { get; set; } = HorizontalAlignment.Stretch;
        public VerticalAlignment VerticalAlignment { get; set; } = VerticalAlignment.Stretch;
    }

    public sealed class LaunchActivatedEventArgs : EventArgs
    {
        public LaunchActivatedEventArgs(string arguments) => Arguments = arguments;

        public string Arguments { get; }
    }

    /// <summary>The WinUI application object; created on the UI thread, launched by the host.</summary>
    public class Application
    {
        private readonly DispatcherQueue? _queue;

        public Application()
        {
            _queue = DispatcherQueue.GetForCurrentThread();
            Current = this;
        }

        public static Application? Current { get; private set; }

        /// <summary>What WinUI's XAML loader does for markup with no content beyond its root.</summary>
        public static void LoadComponent(object component, Uri resourceLocator)
        {
        }

        protected virtual void OnLaunched(LaunchActivatedEventArgs args)
        {
        }

        /// <summary>Closes the windows and ends the UI thread's loop.</summary>
        public void Exit()
        {
            if (_queue == null)
            {
                return;
            }
            _queue.TryEnqueue(() =>
            {
                OnExiting();
                _queue.Stop();
            });
        }

        /// <summary>The host's call into the app once it is created (WinUI's activation).</summary>
        internal void Launch(string arguments) => OnLaunched(new LaunchActivatedEventArgs(arguments));

        internal virtual void OnExiting()
        {
        }
    }

    public class Window
    {
        public Window() => AppWindow = new AppWindow();

        public UIElement? Content { get; set; }

        public string Title { get; set; } = "";

        public AppWindow AppWindow { get; }

        /// <summary>True once activated; the window is then shown and in the foreground.</summary>
        public bool Visible { get; private set; }

        public void Activate()
        {
            Visible = true;
            AppWindow.Show();
        }

        public void Close()
        {
            Visible = false;
            Closed?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler? Closed;
    }
}

namespace Microsoft.UI.Xaml.Controls
{
    public class Panel : FrameworkElement
    {
        public List<UIElement> Children { get; } = new();
    }

    public class Grid : Panel
    {
    }

    public class ContentControl : FrameworkElement
    {
        public object? Content { get; set; }
    }
}

namespace Microsoft.UI.Xaml.Media
{
    public class Brush
    {
    }

    public class SolidColorBrush : Brush
    {
        public SolidColorBrush(global::Windows.UI.Color color) => Color = color;

        public global::Windows.UI.Color Color { get; set; }
    }
}

namespace Microsoft.UI.Xaml.Shapes
{
    public class Shape : FrameworkElement
    {
        public Media.Brush? Fill { get; set; }
    }

    public sealed class Rectangle : Shape
    {
    }
}

namespace Microsoft.UI.Windowing
{
    public enum AppWindowPresenterKind
    {
        Default,
        CompactOverlay,
        FullScreen,
        Overlapped,
    }

    public sealed class AppWindowPresenter
    {
        internal AppWindowPresenter(AppWindowPresenterKind kind) => Kind = kind;

        public AppWindowPresenterKind Kind { get; }
    }

    /// <summary>The window as the shell sees it: its presenter (overlapped or full screen) and z-order.</summary>
    public sealed class AppWindow
    {
        public AppWindowPresenter Presenter { get; private set; } = new(AppWindowPresenterKind.Overlapped);

        public bool IsVisible { get; private set; }

        /// <summary>Set by MoveInZOrderAtTop; cleared when the window leaves full screen.</summary>
        internal bool IsOnTop { get; private set; }

        public event EventHandler? Changed;

        public void SetPresenter(AppWindowPresenterKind kind)
        {
            var effective = kind == AppWindowPresenterKind.Default ? AppWindowPresenterKind.Overlapped : kind;
            if (Presenter.Kind == effective)
            {
                return;
            }
            Presenter = new AppWindowPresenter(effective);
            if (effective != AppWindowPresenterKind.FullScreen)
            {
                IsOnTop = false;
            }
            Changed?.Invoke(this, EventArgs.Empty);
        }

        public void Show() => IsVisible = true;

        public void MoveInZOrderAtTop() => IsOnTop = true;
    }
}
