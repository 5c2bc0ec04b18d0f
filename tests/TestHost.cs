using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Atheros.Net;
using Atheros.Toolkit;
using Atheros.Toolkit.Modularity;
using Wcct.Infrastructure;
using Wcct.SoftAP;
using Wcct.SoftAP.Services;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Wcct.SoftAP.Tests
{
    /// <summary>
    /// Does the host's part for a test: a machine as it is at first with nothing saved, a
    /// synchronization context, the host's close and tray services, and the module loaded.
    /// </summary>
    internal sealed class TestHost : IAppClosable, ITrayDataService, IModuleProperties
    {
        private readonly uint _maxNumberOfPeers;

        public TestHost(uint maxNumberOfPeers = 4, Action<WlanHostedNetwork> configureSystem = null)
        {
            SimulatedDevice.Reset();
            File.Delete(Path.Combine(AppContext.BaseDirectory, "Wcct.Settings.json"));
            if (configureSystem != null)
            {
                configureSystem(new WlanHostedNetwork());
            }

            SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
            ServiceKit.Register<IAppClosable>(this);
            ServiceKit.Register<ITrayDataService>(this);
            _maxNumberOfPeers = maxNumberOfPeers;
            new SoftAPModule().Initialize(this);
            Service = ServiceLocator.GetInstance<IWlanHostedNetworkService>();
        }

        public event CancelEventHandler Closing;

        public IWlanHostedNetworkService Service { get; }

        public List<object> Activities { get; } = new List<object>();

        public List<Action<Action>> ClosableTasks { get; } = new List<Action<Action>>();

        public T GetProperty<T>(string name, T defaultValue)
        {
            return name == "MaxNumberOfPeers" ? (T)(object)_maxNumberOfPeers : defaultValue;
        }

        public void AddClosableTask(Action<Action> task)
        {
            ClosableTasks.Add(task);
        }

        public void AddActivity(object activity)
        {
            Activities.Add(activity);
        }

        public void RemoveActivity(object activity)
        {
            Activities.Remove(activity);
        }

        /// <summary>
        /// Raises Closing as the host does; false when a handler refused the close.
        /// </summary>
        public bool Close()
        {
            var e = new CancelEventArgs();
            Closing?.Invoke(this, e);
            return !e.Cancel;
        }

        /// <summary>
        /// Calls a start or stop of the service and waits for its callback.
        /// </summary>
        public static (bool Result, Exception Error) Run(Action<AsyncResultEventHandler> call)
        {
            var done = new TaskCompletionSource<(bool, Exception)>();
            call((sender, result, error) => done.TrySetResult((result, error)));
            Assert.True(done.Task.Wait(5000), "no callback");
            return done.Task.Result;
        }

        /// <summary>
        /// Waits until the service leaves Starting or Stopping.
        /// </summary>
        public void WaitWhileBusy()
        {
            SpinWait.SpinUntil(() => Service.State != WlanHostedNetworkServiceState.Starting
                && Service.State != WlanHostedNetworkServiceState.Stopping, 5000);
        }
    }
}
