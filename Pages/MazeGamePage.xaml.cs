using KidsSafeDesktop.Helpers;
using KidsSafeDesktop.ViewModels;

namespace KidsSafeDesktop.Pages;

public partial class MazeGamePage : ContentPage
{
    private readonly MazeGameViewModel _vm;
    private Image? _panda;
    private double _lastCell;
    private bool _building;

    public MazeGamePage()
    {
        InitializeComponent();
        NavigationPage.SetHasNavigationBar(this, false);
        _vm = new MazeGameViewModel();
        BindingContext = _vm;
        _vm.PropertyChanged += OnVmPropertyChanged;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        _vm.Start();
        BuildBoard();
    }

    private void OnVmPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Only the panda moves on a step, so it is moved to its new cell without rebuilding the
        // board.
        if ((e.PropertyName == "PlayerRow" || e.PropertyName == "PlayerCol") && _panda != null)
        {
            Grid.SetRow(_panda, _vm.PlayerRow);
            Grid.SetColumn(_panda, _vm.PlayerCol);
        }
    }

    private double ComputeCell()
    {
        int dim = _vm.Dim;
        double w = MazeHost.Width;
        double h = MazeHost.Height;
        // Before the first layout the host reports a non-positive size, so the cell size is
        // estimated from the screen instead, and the board still gets built in OnAppearing.
        if (w <= 0 || h <= 0)
        {
            var (sw, sh) = BoardMetrics.EstimateByScreen(36, 230);
            w = sw; h = sh;
        }
        // Leaves a 4-unit margin on each side and keeps the cell between 14 and 46. For example, a
        // 508 x 408 host with Dim 21 gives 400 / 21 ≈ 19 per cell before clamping.
        return BoardMetrics.Fit(w - 8, h - 8, dim, dim, 14, 46);
    }

    private void OnMazeHostSizeChanged(object? sender, EventArgs e)
    {
        // BuildBoard changes MazeGrid's requested size, which can raise SizeChanged again on the
        // host while a build is running; this flag stops that from starting a nested rebuild.
        if (_building) return;
        if (MazeHost.Width <= 0 || MazeHost.Height <= 0) return;
        // Ignores size changes that move the cell size by less than 1.5 units, so small layout
        // jitter does not rebuild the whole board and cannot loop through its own resize.
        if (Math.Abs(ComputeCell() - _lastCell) < 1.5) return;
        BuildBoard();
    }

    private void BuildBoard()
    {
        var dim = _vm.Dim;
        var cell = ComputeCell();
        _building = true;
        try
        {
            MazeGrid.RowDefinitions.Clear();
            MazeGrid.ColumnDefinitions.Clear();
            for (int i = 0; i < dim; i++)
            {
                MazeGrid.RowDefinitions.Add(new RowDefinition(new GridLength(cell)));
                MazeGrid.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(cell)));
            }
            MazeGrid.Children.Clear();
            MazeGrid.WidthRequest = dim * cell;
            MazeGrid.HeightRequest = dim * cell;

            // Corner radius scales with the cell, at 12 percent, but never drops below 2, so path
            // cells stay rounded on small boards.
            double radius = Math.Max(2, cell * 0.12);
            for (int r = 0; r < dim; r++)
            for (int c = 0; c < dim; c++)
            {
                if (_vm.IsPassage(r, c))
                {
                    var cellView = new Border
                    {
                        WidthRequest = cell,
                        HeightRequest = cell,
                        BackgroundColor = Color.FromArgb("#FFF8E1"),
                        StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle { CornerRadius = radius },
                        StrokeThickness = 0,
                        Padding = 0,
                    };
                    // Copies the loop variables so that each tap handler keeps its own cell
                    // coordinates.
                    int rr = r, cc = c;
                    var tap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                    tap.Tapped += (s, e) => _vm.TryMove(rr, cc);
                    cellView.GestureRecognizers.Add(tap);
                    Grid.SetRow(cellView, r);
                    Grid.SetColumn(cellView, c);
                    MazeGrid.Children.Add(cellView);
                }
                else
                {
                    // wall: solid block drawn as dark BoxView
                    var wall = new BoxView
                    {
                        WidthRequest = cell,
                        HeightRequest = cell,
                        Color = Color.FromArgb("#6D4C41"),
                    };
                    Grid.SetRow(wall, r);
                    Grid.SetColumn(wall, c);
                    MazeGrid.Children.Add(wall);
                }
            }

            // Start marker overlay
            var startImg = new Image
            {
                Source = "maze_start.png",
                WidthRequest = cell * 0.78,
                HeightRequest = cell * 0.78,
                InputTransparent = true,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
            };
            Grid.SetRow(startImg, _vm.StartPos.R);
            Grid.SetColumn(startImg, _vm.StartPos.C);
            MazeGrid.Children.Add(startImg);

            // End marker overlay
            var endImg = new Image
            {
                Source = "maze_end.png",
                WidthRequest = cell * 0.78,
                HeightRequest = cell * 0.78,
                InputTransparent = true,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
            };
            Grid.SetRow(endImg, _vm.End.R);
            Grid.SetColumn(endImg, _vm.End.C);
            MazeGrid.Children.Add(endImg);

            // Avatar (panda)
            _panda = new Image
            {
                Source = "maze_panda.png",
                WidthRequest = cell * 0.96,
                HeightRequest = cell * 0.96,
                InputTransparent = true,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
            };
            Grid.SetRow(_panda, _vm.PlayerRow);
            Grid.SetColumn(_panda, _vm.PlayerCol);
            MazeGrid.Children.Add(_panda);

            // Records the cell size the board was built with, which the resize check compares
            // against.
            _lastCell = cell;
        }
        finally
        {
            _building = false;
        }
    }

    private async void OnBack(object? sender, EventArgs e)
    {
        await Navigation.PopAsync();
    }

    private void OnReplay(object? sender, EventArgs e)
    {
        // Replay may change the maze or its size, so the whole board is rebuilt afterwards.
        _vm.Replay();
        BuildBoard();
    }
}
