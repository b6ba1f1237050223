using KidsSafeDesktop.Models;
using KidsSafeDesktop.Services;
using Microsoft.Maui.Controls;

namespace KidsSafeDesktop.ViewModels
{
    /// <summary>一个可开关的游戏开关（供 UI 绑定）。</summary>
    public class GameToggle : BaseViewModel
    {
        public GameInfo Info { get; }
        private bool _isOn;
        /// <summary>
        /// SetProperty only notifies the UI; this shown code does not save the setting.
        /// </summary>
        public bool IsOn { get => _isOn; set => SetProperty(ref _isOn, value); }
        public GameToggle(GameInfo info, bool isOn) { Info = info; _isOn = isOn; }
    }
}
