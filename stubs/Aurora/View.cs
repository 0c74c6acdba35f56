// Stand-in for the host program's view helpers (namespaces Aurora.View, Aurora.Api.Control,
// AuroraDeviceCommon.Views): property-change base, commands, message boxes, the log history view model and the
// device view-model base.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using Aurora;
using Aurora.Api;
using Aurora.View;

namespace Aurora.View
{
    public class NotifyPropertyChangedBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (Equals(field, value)) return false;
            field = value;
            NotifyPropertyChanged(propertyName);
            return true;
        }

        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public class DelegateCommand : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Func<object, bool> _canExecute;

        public DelegateCommand(Action<object> execute, Func<object, bool> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        public bool CanExecute(object parameter) => _canExecute?.Invoke(parameter) ?? true;

        public void Execute(object parameter) => _execute(parameter);
    }

    public static class MessageUtil
    {
        public static bool ShowYesNoMessageDialog(string title, string message)
            => MessageBox.Show(message, title, MessageBoxButton.YesNo) == MessageBoxResult.Yes;

        public static void ShowSaveSuccessDialog() => MessageBox.Show("Saved.", "Save");

        public static void ShowSaveFailedDialog() => MessageBox.Show("Saving failed.", "Save");
    }

    /// <summary>Keeps the last lines the host's loggers wrote under one category.</summary>
    public class HislogSourceLogger
    {
        public HislogSourceLogger(string category, int maxItems)
        {
            Logger.Written += (cat, line) =>
            {
                if (cat != category) return;
                lock (Lines)
                {
                    Lines.Add(line);
                    while (Lines.Count > maxItems) Lines.RemoveAt(0);
                }
            };
        }

        public ObservableCollection<string> Lines { get; } = new ObservableCollection<string>();
    }

    public class HislogViewModel : NotifyPropertyChangedBase
    {
        public HislogViewModel(HislogSourceLogger source, int visibleLines)
        {
            Source = source;
            CMD_Clear = new DelegateCommand(_ => { lock (source.Lines) source.Lines.Clear(); });
        }

        public HislogSourceLogger Source { get; }
        public ICommand CMD_Clear { get; }
        public Visibility FilterVisibility { get; set; }
        public Visibility AutoScrollVisibility { get; set; }
    }
}

namespace Aurora.Api.Control
{
    public static class DialogUtil
    {
        public static bool? ShowDlg(Window dialog, Window owner)
        {
            dialog.Owner = owner;
            return dialog.ShowDialog();
        }
    }
}

namespace AuroraDeviceCommon.Views
{
    /// <summary>Base of the host's device panels: the device and a command the view fires when its visibility changes.</summary>
    public class BaseDeviceViewModel : NotifyPropertyChangedBase
    {
        protected IAuroraEnvironment _Env;
        protected Device _Device;

        public BaseDeviceViewModel(IAuroraEnvironment env, Device device)
        {
            _Env = env;
            _Device = device;
            CMD_VisibleChanged = new DelegateCommand(VisibleChanged);
        }

        public ICommand CMD_VisibleChanged { get; }

        protected virtual void VisibleChanged(object isVisible) { }
    }
}
