// A stand-in for the school site's web server (the real one is not part of this product):
// it serves the site's files and its counter, log, view-log and thought services for the pages to run against.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Hashing = telrobex.Program.Hashing;

namespace SiteServer
{
    public static class Program
    {
        const string Text = "text/plain; charset=utf-8";
        static readonly object stateLock = new object();
        static string siteFolder;
        static string stateFolder;
        static byte[] logKey;

        public static void Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.Error.WriteLine("usage: SiteServer SITE_FOLDER URL LOG_KEY");
                return;
            }
            siteFolder = Path.TrimEndingDirectorySeparator(Path.GetFullPath(args[0]));
            string prefix = args[1].EndsWith("/") ? args[1] : args[1] + "/";
            Uri uri = new Uri(prefix);
            logKey = Hashing.GetHashKey(args[2]);
            stateFolder = Environment.GetEnvironmentVariable("SITESERVER_STATE");
            if (string.IsNullOrEmpty(stateFolder))
            {
                stateFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "SiteServer", uri.Host + "_" + uri.Port);
            }
            Directory.CreateDirectory(stateFolder);

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Console.WriteLine("serving " + args[0] + " at " + prefix);
            Console.Out.Flush();
            while (true)
            {
                HttpListenerContext context = listener.GetContextAsync().GetAwaiter().GetResult();
                Task.Run(() => Handle(context));
            }
        }

        static void Handle(HttpListenerContext context)
        {
            HttpListenerResponse response = context.Response;
            try
            {
                response.Headers["Cache-Control"] = "no-cache";
                Uri url = context.Request.Url;
                switch (url.AbsolutePath)
                {
                    case "/counter": Send(response, 200, Text, Count().ToString()); break;
                    case "/log": Log(url.Query); Send(response, 200, Text, "OK"); break;
                    case "/vlog": Send(response, 200, Text, Hashing.Encrypt(logKey, ReadLog())); break;
                    case "/thought": Send(response, 200, Text, Thought()); break;
                    default: StaticFile(response, Uri.UnescapeDataString(url.AbsolutePath)); break;
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("error: " + ex.Message);
                try { Send(response, 500, Text, "Server Error"); } catch { response.Abort(); }
            }
        }

        static void Send(HttpListenerResponse response, int status, string contentType, object body)
        {
            byte[] bytes = body as byte[] ?? Encoding.UTF8.GetBytes((string)body);
            response.StatusCode = status;
            response.ContentType = contentType;
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }

        static long Count()
        {
            lock (stateLock)
            {
                string file = Path.Combine(stateFolder, "counter");
                long count = 0;
                if (File.Exists(file))
                {
                    long.TryParse(File.ReadAllText(file).Trim(), out count);
                }
                File.WriteAllText(file, (++count).ToString());
                return count;
            }
        }

        static void Log(string query)
        {
            string c = "", u = "";
            foreach (string part in query.TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                string[] pair = part.Split('=', 2);
                string value = pair.Length > 1 ? WebUtility.UrlDecode(pair[1]) : "";
                if (pair[0] == "c") { c = value; }
                if (pair[0] == "u") { u = value; }
            }
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "  c=" + c + " u=" + u + Environment.NewLine;
            lock (stateLock)
            {
                File.AppendAllText(Path.Combine(stateFolder, "log"), line);
            }
        }

        static string ReadLog()
        {
            string file = Path.Combine(stateFolder, "log");
            string text;
            lock (stateLock)
            {
                text = File.Exists(file) ? File.ReadAllText(file) : "";
            }
            return text.Trim().Length == 0 ? "<html></html>" : text;
        }

        static string Thought()
        {
            string[] lines = Array.FindAll(File.ReadAllLines(Path.Combine(siteFolder, "thoughts.txt")), l => l.Trim().Length > 0);
            return lines.Length == 0 ? "" : lines[Random.Shared.Next(lines.Length)];
        }

        static void StaticFile(HttpListenerResponse response, string path)
        {
            string file = Path.GetFullPath(Path.Combine(siteFolder, path.TrimStart('/')));
            if (path == "/" || !file.StartsWith(siteFolder + Path.DirectorySeparatorChar) || !File.Exists(file))
            {
                Send(response, 404, Text, "Not Found");
                return;
            }
            string type;
            switch (Path.GetExtension(file).ToLowerInvariant())
            {
                case ".txt": type = Text; break;
                case ".xml": type = "text/xml; charset=utf-8"; break;
                case ".html": type = "text/html; charset=utf-8"; break;
                case ".png": type = "image/png"; break;
                case ".jpg": type = "image/jpeg"; break;
                case ".gif": type = "image/gif"; break;
                default: type = "application/octet-stream"; break;
            }
            Send(response, 200, type, File.ReadAllBytes(file));
        }
    }
}
