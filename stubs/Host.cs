// Stand-in for the Android host of Xamarin.Forms: a UI thread that runs what the app posts, a
// ticker whose animations end at once, named sizes, RuntimePlatform "Android", the app's
// properties kept in a file (SFTP_MANAGER_PROPERTIES, else ~/.sftp-manager-properties.xml) so that
// they outlive a run, system resources, and the open alert that the screen answers.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Host
{
    public class PlatformServices : SynchronizationContext, IPlatformServices
    {
        readonly BlockingCollection<(Action action, bool isApp)> queue = new BlockingCollection<(Action, bool)>();
        readonly Thread thread;
        int pending;

        public PlatformServices()
        {
            thread = new Thread(() =>
            {
                SetSynchronizationContext(this);
                foreach (var (action, isApp) in queue.GetConsumingEnumerable())
                {
                    try { action(); }
                    catch (Exception e) { Console.Error.WriteLine(e); }
                    if (isApp)
                        LastActivity = DateTime.UtcNow;
                    Interlocked.Decrement(ref pending);
                }
            }) { IsBackground = true };
            thread.Start();
        }

        public static new PlatformServices Current { get; private set; }
        public static AlertArguments Alert { get; set; }
        public DateTime LastActivity { get; private set; } = DateTime.UtcNow;
        public bool IsQueueEmpty => pending == 0;

        public static void Init()
        {
            if (Current != null)
                return;
            // SSH.NET and the app block pool threads while they wait for the server; a phone's
            // pool grows at once, this one would add a thread a second.
            ThreadPool.SetMinThreads(32, 32);
            Device.PlatformServices = Current = new PlatformServices();
            DependencyService.Register<IDeserializer, PropertiesFile>();
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
            MessagingCenter.Subscribe<Page, AlertArguments>(Current, Page.AlertSignalName, (page, alert) => Alert = alert);
        }

        public void Invoke(Action action)
        {
            var done = new TaskCompletionSource<bool>();
            Enqueue(() =>
            {
                try { action(); done.SetResult(true); }
                catch (Exception e) { done.SetException(e); }
            }, false);
            done.Task.GetAwaiter().GetResult();
        }

        public override void Post(SendOrPostCallback d, object state) => BeginInvokeOnMainThread(() => d(state));

        /// <summary>
        /// What the app posts; the screen's own calls through Invoke don't count as activity.
        /// </summary>
        public void BeginInvokeOnMainThread(Action action) => Enqueue(action, true);

        void Enqueue(Action action, bool isApp)
        {
            if (isApp)
                LastActivity = DateTime.UtcNow;
            Interlocked.Increment(ref pending);
            queue.Add((action, isApp));
        }

        public bool IsInvokeRequired => Thread.CurrentThread != thread;
        public string RuntimePlatform => Device.Android;
        /// <summary>
        /// Always Light here, while Android reports the system's dark or light mode.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;
        public Ticker CreateTicker() => new ImmediateTicker();
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = System.Security.Cryptography.MD5.Create())
                return BitConverter.ToString(md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(input))).Replace("-", "");
        }

        /// <summary>
        /// Every named size gives 14 in this stub, while Android gives a distinct size for each
        /// NamedSize value.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => 14;
        public Color GetNamedColor(string name) => Color.Default;
        /// <summary>
        /// Throws in this stub, while Android fetches the stream over HTTP.
        /// </summary>
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();
        /// <summary>
        /// Throws here, while Android gives the app's isolated storage.
        /// </summary>
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
        /// <summary>
        /// Only writes the address to the console; Android hands it to another app to open.
        /// </summary>
        public void OpenUriAction(Uri uri) => Console.WriteLine("Open: " + uri);

        public void StartTimer(TimeSpan interval, Func<bool> callback) =>
            Task.Delay(interval).ContinueWith(t => BeginInvokeOnMainThread(() =>
            {
                if (callback())
                    StartTimer(interval, callback);
            }));

        public void QuitApplication()
        {
        }

        /// <summary>
        /// Gives an empty size for every view, while Android measures the native view.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest();
    }

    class ImmediateTicker : Ticker
    {
        bool enabled;

        protected override void EnableTimer()
        {
            enabled = true;
            Tick();
        }

        void Tick() => Device.BeginInvokeOnMainThread(() =>
        {
            if (!enabled)
                return;
            SendSignals(60000);
            Tick();
        });

        protected override void DisableTimer() => enabled = false;
    }

    class PropertiesFile : IDeserializer
    {
        static readonly object locker = new object();
        readonly DataContractSerializer serializer = new DataContractSerializer(typeof(Dictionary<string, object>));

        static string FilePath => Environment.GetEnvironmentVariable("SFTP_MANAGER_PROPERTIES") ??
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".sftp-manager-properties.xml");

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            lock (locker)
            {
                if (!File.Exists(FilePath))
                    return Task.FromResult<IDictionary<string, object>>(new Dictionary<string, object>());
                using (var stream = File.OpenRead(FilePath))
                    return Task.FromResult((IDictionary<string, object>)serializer.ReadObject(stream));
            }
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            lock (locker)
            {
                using (var stream = File.Create(FilePath))
                    serializer.WriteObject(stream, new Dictionary<string, object>(properties));
            }
            return Task.CompletedTask;
        }
    }

    class SystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }
}
