// The host application's part, and no more, in a console: it loads the module, makes the models of
// its pages as the host's navigation would, and drives them by commands read from standard input.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using Atheros.Net;
using Atheros.Toolkit;
using Atheros.Toolkit.Modularity;
using Wcct.Infrastructure;
using Wcct.SoftAP;
using Wcct.SoftAP.Services;
using Wcct.SoftAP.Views;

namespace SoftAPHost
{
    /// <summary>
    /// The host: its close, its tray and the module's properties.
    /// </summary>
    internal sealed class ConsoleHost : IAppClosable, ITrayDataService, IModuleProperties
    {
        /// <summary>
        /// The one lock under which the module's code runs, as on the host's UI thread.
        /// </summary>
        public static readonly object Gate = new object();

        /// <summary>
        /// The raw text that follows --MaxNumberOfPeers on the command line, or null when that text
        /// is missing; it is converted only when GetProperty asks for it.
        /// </summary>
        private readonly string _maxNumberOfPeers;

        public ConsoleHost(string maxNumberOfPeers)
        {
            _maxNumberOfPeers = maxNumberOfPeers;
        }

        /// <summary>
        /// Raised by RaiseClosing under Gate; a handler refuses the close by setting Cancel on the
        /// shared event args.
        /// </summary>
        public event CancelEventHandler Closing;

        /// <summary>
        /// Each task is handed a callback to call when it has finished; Close waits up to ten
        /// seconds per task for that call.
        /// </summary>
        public List<Action<Action>> ClosableTasks { get; } = new List<Action<Action>>();

        /// <summary>
        /// Only counted, by PrintStatus, as the tray activities.
        /// </summary>
        public List<object> Activities { get; } = new List<object>();

        public T GetProperty<T>(string name, T defaultValue)
        {
            // Only the name "MaxNumberOfPeers" is answered, through Convert.ChangeType on the
            // stored text: "5" asked as uint gives 5u. Any other name gives the caller's default,
            // and text that does not convert to T makes ChangeType throw out of this call.
            return name == "MaxNumberOfPeers" ? (T)Convert.ChangeType(_maxNumberOfPeers, typeof(T)) : defaultValue;
        }

        public void AddClosableTask(Action<Action> task)
        {
            ClosableTasks.Add(task);
        }

        public void AddActivity(object activity)
        {
            Activities.Add(activity);
            Console.WriteLine("tray: activity added");
        }

        public void RemoveActivity(object activity)
        {
            Activities.Remove(activity);
            Console.WriteLine("tray: activity removed");
        }

        /// <summary>
        /// Raises Closing; false when a handler refused the close.
        /// </summary>
        public bool RaiseClosing()
        {
            // The args are made outside Run so that Cancel can still be read after the lock is
            // released; a handler that throws is printed by Run and does not cancel by itself.
            var e = new CancelEventArgs();
            Run(() => Closing?.Invoke(this, e));
            return !e.Cancel;
        }

        /// <summary>
        /// Runs an action under the lock; an exception is printed and the program goes on.
        /// </summary>
        public static void Run(Action action)
        {
            // Main's commands, the posted callbacks and the closable tasks all take this lock, so
            // module code never runs on two threads at once; Monitor is reentrant, so a nested Run
            // on the same thread does not block.
            lock (Gate)
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    Console.WriteLine("error: {0}: {1}", ex.GetType().Name, ex.Message);
                }
            }
        }
    }

    /// <summary>
    /// Runs each posted callback on the thread pool under the host's lock, one at a time.
    /// </summary>
    internal sealed class ConsoleSynchronizationContext : SynchronizationContext
    {
        public override void Post(SendOrPostCallback d, object state)
        {
            // The pool thread waits for Gate, so a posted callback runs only between the commands
            // Main runs under it. Send is not overridden, so the base class runs it at once on the
            // caller's thread, outside Gate.
            ThreadPool.QueueUserWorkItem(s => ConsoleHost.Run(() => d(state)));
        }
    }

    internal static class Program
    {
        /// <summary>
        /// These are set inside the first Run in Main, and every later command relies on them.
        /// </summary>
        private static ConsoleHost _host;
        private static SoftAPMainViewModel _main;
        private static TraySoftAPMenuItemModel _tray;
        private static TraySoftAPStatusIndicationModel _status;

        private static int Main(string[] args)
        {
            // IndexOf gives -1 when the flag is absent.
            int index = Array.IndexOf(args, "--MaxNumberOfPeers");
            // Text is taken only when an argument follows the flag: "--MaxNumberOfPeers 5" gives
            // "5".
            _host = new ConsoleHost(index >= 0 && index + 1 < args.Length ? args[index + 1] : null);
            // The context is installed on the main thread before the module is initialized and its
            // models are built.
            SynchronizationContext.SetSynchronizationContext(new ConsoleSynchronizationContext());
            // Both services are registered before the module is initialized, so they are in place
            // by the time its code runs.
            ServiceKit.Register<IAppClosable>(_host);
            ServiceKit.Register<ITrayDataService>(_host);

            ConsoleHost.Run(() =>
            {
                // Without the flag the module gets null properties instead of the host.
                new SoftAPModule().Initialize(index >= 0 ? _host : null);
                _main = new SoftAPMainViewModel();
                _tray = new TraySoftAPMenuItemModel();
                _status = new TraySoftAPStatusIndicationModel();
                // The handler prints NetworkState for that property name and
                // IsNetworkConnectedToInternet for any other name.
                _status.PropertyChanged += (sender, e) => Console.WriteLine("status: {0} = {1}", e.PropertyName,
                    e.PropertyName == "NetworkState" ? _status.NetworkState : _status.IsNetworkConnectedToInternet);
                _main.OnNavigatedTo(null);
                _tray.OnNavigatedTo(null);
                _status.OnNavigatedTo(null);
                PrintStatus();
            });

            string line;
            // ReadLine gives null at the end of input, which ends the loop.
            while ((line = Console.ReadLine()) != null)
            {
                // close is handled outside Run because Close takes Gate only piece by piece and
                // waits on the closable tasks between those pieces. If the lock were held during
                // that wait, callbacks posted through ConsoleSynchronizationContext would block
                // until the wait timed out.
                if (line.Trim() == "close")
                {
                    // A refused close leaves the loop reading the next command.
                    if (Close())
                    {
                        return 0;
                    }
                }
                else
                {
                    // A command that throws, such as share with text that is not a number, is
                    // printed by Run, and the loop goes on.
                    ConsoleHost.Run(() => Handle(line.Trim()));
                    // The wait runs outside the lock, so the posted callbacks that finish a start
                    // or stop can run while the next command is held back.
                    WaitWhileBusy();
                }
            }

            // The end of input closes the host, once a start or stop in progress has ended.
            while (!Close())
            {
                WaitWhileBusy();
            }

            return 0;
        }

        private static void Handle(string line)
        {
            // The first space splits the line: "name My Net" gives the command "name" and the text
            // "My Net"; with no space, the text is empty.
            int space = line.IndexOf(' ');
            string command = space < 0 ? line : line.Substring(0, space);
            string text = space < 0 ? string.Empty : line.Substring(space + 1);
            switch (command)
            {
                case "name":
                    _main.NetworkName = text;
                    break;
                case "password":
                    _main.Password = text;
                    break;
                case "interfaces":
                    for (int i = 0; i < _main.NetworkInterfaces.Count; i++)
                    {
                        var networkInterface = _main.NetworkInterfaces[i];
                        // An asterisk marks the interface currently chosen for sharing, and the
                        // printed numbers start at 1.
                        Console.WriteLine("{0} {1} {2}{3}", networkInterface == _main.SharingNetworkInterface ? "*" : " ", i + 1,
                            networkInterface.Name, networkInterface.GetIsActive() ? " (connected)" : string.Empty);
                    }
                    break;
                case "share":
                    // The number is the 1-based one printed by interfaces, so "2" picks index 1;
                    // text that is not a number or is out of range throws, and Run prints the
                    // error.
                    _main.SharingNetworkInterface = _main.NetworkInterfaces[int.Parse(text) - 1];
                    break;
                case "start":
                    Execute(_main.StartNetworkCommand);
                    break;
                case "stop":
                    Execute(_main.StopNetworkCommand);
                    break;
                case "tray":
                    // Any text other than start or stop gives null, which Execute reports as not
                    // allowed.
                    Execute(text == "start" ? _tray.StartNetworkCommand : text == "stop" ? _tray.StopNetworkCommand : null);
                    break;
                case "status":
                    PrintStatus();
                    break;
                case "join":
                    Console.WriteLine(SimulatedDevice.JoinPeer(text) ? "joined" : "refused");
                    break;
                case "leave":
                    Console.WriteLine(SimulatedDevice.LeavePeer(text) ? "left" : "no such peer");
                    break;
                case "radio":
                    // Any text other than "on" turns the radio off.
                    SimulatedDevice.SetRadio(text == "on");
                    break;
                default:
                    Console.WriteLine("unknown command: {0}", line);
                    break;
            }
        }

        private static void Execute(ICommand command)
        {
            // The parameter is always null, both here and in Execute.
            if (command == null || !command.CanExecute(null))
            {
                Console.WriteLine("not allowed now");
                return;
            }

            command.Execute(null);
        }

        private static void PrintStatus()
        {
            Console.WriteLine("name {0}, state {1}, internet {2}, peers {3}, tray activities {4}", _status.NetworkName,
                _status.NetworkState, _status.IsNetworkConnectedToInternet, _status.NetworkPeers.Count, _host.Activities.Count);
        }

        private static void WaitWhileBusy()
        {
            // SpinUntil gives up after ten seconds and returns false; the result is not read, so
            // the caller goes on either way.
            SpinWait.SpinUntil(() => _status.NetworkState != WlanHostedNetworkServiceState.Starting
                && _status.NetworkState != WlanHostedNetworkServiceState.Stopping, 10000);
        }

        /// <summary>
        /// The host's close: Closing, then each closable task until it calls back, then the models
        /// are navigated from and the registered services unloaded.
        /// </summary>
        private static bool Close()
        {
            // A refusal stops the close before any closable task runs.
            if (!_host.RaiseClosing())
            {
                Console.WriteLine("close refused");
                return false;
            }

            // The list is copied, so a task that adds or removes tasks while it runs does not
            // disturb the enumeration.
            foreach (Action<Action> task in _host.ClosableTasks.ToList())
            {
                var done = new ManualResetEventSlim();
                // The task runs under Gate but gets done.Set as its callback, so it can finish
                // later from a posted callback while this thread waits outside the lock.
                ConsoleHost.Run(() => task(done.Set));
                // A task that does not call back within ten seconds is passed over.
                done.Wait(10000);
            }

            ConsoleHost.Run(() =>
            {
                _main.OnNavigatedFrom(null);
                _tray.OnNavigatedFrom(null);
                _status.OnNavigatedFrom(null);
                // The tray data synchronizer is unloaded only after all three models have been
                // navigated from.
                ServiceLocator.GetInstance<SoftAPTrayDataSynchronizer>().Unload();
                Console.WriteLine("closed");
            });
            // The close reports success even when a closable task timed out.
            return true;
        }
    }
}
