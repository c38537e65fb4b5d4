/*
 * Runs its command by itself once a countdown ends, showing the seconds left as its content. The
 * countdown starts when the control loads; StopTimer stops it for good.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace PeltaFen.Controls
{
    public class CommandLauncher : ContentControl
    {
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register(
            "Command", typeof(ICommand), typeof(CommandLauncher), new PropertyMetadata(null));

        public static readonly DependencyProperty DelayProperty = DependencyProperty.Register(
            "Delay", typeof(TimeSpan), typeof(CommandLauncher), new PropertyMetadata(TimeSpan.FromSeconds(30)));

        readonly DispatcherTimer _timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
        TimeSpan _left;

        public CommandLauncher()
        {
            _timer.Tick += Timer_Tick;
            Loaded += (s, e) =>
                {
                    // Each load restarts the countdown from the full Delay, so a control that is
                    // unloaded and loaded again counts from the start.
                    _left = Delay;
                    // The cast truncates, so a Delay of 2.5 seconds shows 2.
                    Content = (int)_left.TotalSeconds;
                    _timer.Start();
                };
            // Stopping on unload keeps a control that is no longer shown from running its command.
            Unloaded += (s, e) => _timer.Stop();
        }

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public TimeSpan Delay
        {
            get { return (TimeSpan)GetValue(DelayProperty); }
            set { SetValue(DelayProperty, value); }
        }

        public void StopTimer()
        {
            _timer.Stop();
        }

        void Timer_Tick(object sender, EventArgs e)
        {
            // With a Delay of 3 seconds the content reads 3, then 2, 1 and 0; the command runs on
            // the tick that reaches 0.
            _left -= _timer.Interval;
            Content = (int)_left.TotalSeconds;
            // A Delay of zero or less still waits one tick before the command runs.
            if (_left > TimeSpan.Zero) return;

            // The timer stops before the command runs, so the command runs at most once per
            // countdown.
            _timer.Stop();
            var command = Command;
            if (command == null) return;

            // A routed command starts its route here, so the page's bindings above handle it.
            var routed = command as RoutedCommand;
            if (routed != null)
            {
                if (routed.CanExecute(null, this)) routed.Execute(null, this);
            }
            else if (command.CanExecute(null))
            {
                command.Execute(null);
            }
        }
    }
}
