using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using Atheros.Net;
using Atheros.Toolkit;
using Atheros.Toolkit.Modularity;
using Wcct.Infrastructure;
using Wcct.SoftAP.Services;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Wcct.SoftAP.Tests
{
    /// <summary>
    /// Does the host's part for a test: a machine as it is at first with nothing saved, a
    /// synchronization context whose posts the test runs, the host's close and tray services, and
    /// the module loaded (with no properties when no peer limit is given).
    /// </summary>
    internal sealed class TestHost : SynchronizationContext, IAppClosable, ITrayDataService, IModuleProperties
    {
        private readonly BlockingCollection<Action> _posts = new BlockingCollection<Action>();
        private readonly uint _maxNumberOfPeers;

        public TestHost(uint? maxNumberOfPeers = null, Action<WlanHostedNetwork> configureSystem = null)
        {
            SimulatedDevice.Reset();
            File.Delete(Path.Combine(AppContext.BaseDirectory, "Wcct.Settings.json"));
            if (configureSystem != null)
            {
                configureSystem(new WlanHostedNetwork());
            }

            SetSynchronizationContext(this);
            ServiceKit.Register<IAppClosable>(this);
            ServiceKit.Register<ITrayDataService>(this);
            _maxNumberOfPeers = maxNumberOfPeers.GetValueOrDefault();
            new SoftAPModule().Initialize(maxNumberOfPeers.HasValue ? this : null);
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

        public override void Post(SendOrPostCallback d, object state)
        {
            _posts.Add(() => d(state));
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
        /// Runs the posted callbacks on the test's thread until the condition holds.
        /// </summary>
        public void RunUntil(Func<bool> condition)
        {
            while (!condition())
            {
                Action post;
                Assert.True(_posts.TryTake(out post, 5000), "nothing was posted");
                post();
            }
        }

        public void WaitWhileBusy()
        {
            RunUntil(() => Service.State != WlanHostedNetworkServiceState.Starting
                && Service.State != WlanHostedNetworkServiceState.Stopping);
        }

        /// <summary>
        /// Calls a start or stop of the service and runs the posts until its callback.
        /// </summary>
        public (bool Result, Exception Error) Run(Action<AsyncResultEventHandler> call)
        {
            (bool, Exception)? outcome = null;
            call((sender, result, error) => outcome = (result, error));
            RunUntil(() => outcome.HasValue);
            return outcome.Value;
        }

        public void Start(string name = "Home_1", string password = "secret123")
        {
            Service.Name = name;
            Service.Password = password;
            var started = Run(Service.StartAsync);
            Assert.True(started.Result, started.Error?.ToString());
        }

        public static NetworkInterface Adapter(string name)
        {
            return SimulatedDevice.Adapters.First(a => a.Name == name);
        }
    }
}
