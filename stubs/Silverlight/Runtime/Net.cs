// Stand-in for Silverlight's System.Net.WebClient and its isolated storage settings.
// Downloads are fetched over HTTP when the host pumps them, one at a time, and complete on the
// page's thread. Settings persist as files outside the repo, per site (scheme, host, port) and app.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net.Http;
using System.Text.Json;
using System.Windows;
using System.Windows.Browser;

namespace System.Net
{
    public class DownloadStringCompletedEventArgs : AsyncCompletedEventArgs
    {
        private readonly string result;

        internal DownloadStringCompletedEventArgs(string result, Exception error) : base(error, false, null)
        {
            this.result = result;
        }

        public string Result
        {
            get { RaiseExceptionIfNecessary(); return result; }
        }
    }

    public delegate void DownloadStringCompletedEventHandler(object sender, DownloadStringCompletedEventArgs e);

    public class OpenReadCompletedEventArgs : AsyncCompletedEventArgs
    {
        internal OpenReadCompletedEventArgs() : base(null, false, null) { }
    }

    public delegate void OpenReadCompletedEventHandler(object sender, OpenReadCompletedEventArgs e);

    public class WebClient
    {
        private static readonly HttpClient http = new HttpClient();
        internal static readonly Queue<KeyValuePair<WebClient, Uri>> Pending = new Queue<KeyValuePair<WebClient, Uri>>();

        public event DownloadStringCompletedEventHandler DownloadStringCompleted;
        public event OpenReadCompletedEventHandler OpenReadCompleted;

        public bool IsBusy { get; private set; }

        public void DownloadStringAsync(Uri address)
        {
            if (IsBusy) { throw new NotSupportedException("WebClient does not support concurrent I/O operations."); }
            IsBusy = true;
            Pending.Enqueue(new KeyValuePair<WebClient, Uri>(this, address.IsAbsoluteUri ? address : new Uri(new Uri(HtmlPage.Href), address)));
        }

        // Fetches the next pending download; raises its completion unless the page has gone.
        internal static bool CompleteNext(bool raise)
        {
            if (Pending.Count == 0) { return false; }
            KeyValuePair<WebClient, Uri> next = Pending.Dequeue();
            string result = null;
            Exception error = null;
            try
            {
                HttpResponseMessage response = http.GetAsync(next.Value).GetAwaiter().GetResult();
                if (!response.IsSuccessStatusCode)
                {
                    throw new WebException("The remote server returned an error: " + response.StatusCode + ".");
                }
                result = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                error = ex as WebException ?? new WebException(ex.Message, ex);
            }
            next.Key.IsBusy = false;
            if (raise)
            {
                next.Key.DownloadStringCompleted?.Invoke(next.Key, new DownloadStringCompletedEventArgs(result, error));
            }
            return true;
        }
    }
}

namespace System.IO.IsolatedStorage
{
    public sealed class IsolatedStorageSettings
    {
        private readonly string file;
        private readonly Dictionary<string, string> values;

        private IsolatedStorageSettings(string name)
        {
            Uri page = new Uri(HtmlPage.Href);
            string root = Environment.GetEnvironmentVariable("SILVERLIGHT_ISOSTORE");
            if (string.IsNullOrEmpty(root))
            {
                root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Silverlight", "IsolatedStorage");
            }
            string site = Path.Combine(root, page.Scheme + "_" + page.Host + "_" + page.Port);
            Directory.CreateDirectory(site);
            file = Path.Combine(site, name + ".json");
            values = File.Exists(file) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file)) : new Dictionary<string, string>();
        }

        public static IsolatedStorageSettings SiteSettings
        {
            // Each read of this property builds a new instance loaded from the file, whereas
            // Silverlight hands back one shared instance.
            get { return new IsolatedStorageSettings("site"); }
        }

        public static IsolatedStorageSettings ApplicationSettings
        {
            get { return new IsolatedStorageSettings("app-" + Application.Current.GetType().Assembly.GetName().Name); }
        }

        public object this[string key]
        {
            get { return values[key]; }
            // Values are stored as their ToString text and written to disk at once, so reading
            // back gives a string rather than the original object, whereas Silverlight keeps the
            // objects and writes them on Save or at exit.
            set { values[key] = value?.ToString(); Save(); }
        }

        public void Add(string key, object value)
        {
            values.Add(key, value?.ToString());
            Save();
        }

        private void Save()
        {
            File.WriteAllText(file, JsonSerializer.Serialize(values));
        }
    }
}
