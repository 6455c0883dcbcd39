using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading.Tasks;
using System.Web;

namespace StatsMyGameValheim.Tests
{
    /// <summary>
    /// Loads the plug-in once, as the mod loader and the engine do, and collects the forms that
    /// it posts on a listener on this machine.
    /// </summary>
    public class PluginFixture
    {
        public readonly string DefaultKey;
        public readonly string Url;
        private readonly HttpListener listener = new HttpListener();
        private readonly List<NameValueCollection> posts = new List<NameValueCollection>();
        private int mark;

        public PluginFixture()
        {
            typeof(Mod).GetMethod("Awake", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(new Mod(), null);
            DefaultKey = Mod.Key.Value;
            Mod.Key.Value = "test-key";
            listener.Prefixes.Add("http://127.0.0.1:" + FreePort() + "/");
            listener.Start();
            Url = listener.Prefixes.First() + "api.php";
            Mod.Url.Value = Url;
            _ = Listen();
            EnvMan.instance = new EnvMan { m_day = 7 };
            Localization.instance = new Localization();
            Player.m_localPlayer = new Player { m_name = "Tester" };
        }

        public static int FreePort()
        {
            var socket = new TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            var port = ((IPEndPoint)socket.LocalEndpoint).Port;
            socket.Stop();
            return port;
        }

        private async Task Listen()
        {
            while (listener.IsListening)
            {
                var context = await listener.GetContextAsync();
                var form = HttpUtility.ParseQueryString(await new StreamReader(context.Request.InputStream).ReadToEndAsync());
                lock (posts)
                {
                    posts.Add(form);
                }
                context.Response.Close();
            }
        }

        /// <summary>
        /// From now on, only later posts count.
        /// </summary>
        public void Begin()
        {
            lock (posts)
            {
                mark = posts.Count;
            }
        }

        /// <summary>
        /// Waits up to five seconds for count posts whose fields start with the given ones, then a
        /// moment more for any that should not come, and returns all of them in their order.
        /// </summary>
        public async Task<List<NameValueCollection>> Sent(int count, params string[] fields)
        {
            var end = DateTime.Now.AddSeconds(5);
            while (Matching(fields).Count < count && DateTime.Now < end)
            {
                await Task.Delay(20);
            }
            await Task.Delay(300);
            return Matching(fields);
        }

        private List<NameValueCollection> Matching(string[] fields)
        {
            lock (posts)
            {
                return posts.Skip(mark).Where(post => fields.Select((field, i) => post["p" + (i + 1)] == field).All(same => same)).ToList();
            }
        }
    }
}
