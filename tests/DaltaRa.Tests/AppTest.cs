using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using DaltaRa.Droid;
using DaltaRa.Droid.Services;
using DaltaRa.Manager;
using DaltaRa.Platform;
using DaltaRa.Server;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DaltaRa.Tests
{
    /// <summary>
    /// A job test's frame: the server stand-in on a free loopback port, a fresh data folder, the
    /// settings pointed at both, then the head's own start; the screen is driven by text commands.
    /// </summary>
    public abstract class AppTest : IDisposable
    {
        protected readonly WebApplication Server;
        protected readonly StringWriter Mail = new StringWriter();
        protected readonly string DataFolder = Directory.CreateTempSubdirectory("daltara").FullName;

        protected Store Store => Server.Services.GetRequiredService<Store>();

        protected bool Likes(int idContenido, int userId) => Store.Contenido(idContenido)["likes"].AsArray().Any(l => Store.I(l) == userId);

        /// <summary>The element and its descendants of type T, in tree order.</summary>
        protected static IEnumerable<T> All<T>(Element e) =>
            (e is T t ? new[] { t } : new T[0]).Concat(((IElementController)e).LogicalChildren.SelectMany(All<T>));

        protected AppTest()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            string url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Server = StubServer.Build(url, Mail);
            Server.StartAsync().GetAwaiter().GetResult();
            Environment.SetEnvironmentVariable("DALTARA_SERVER_URL", url);
            Environment.SetEnvironmentVariable("DALTARA_DATA", DataFolder);
        }

        /// <summary>Starts the app; introDone skips the introduction, userId leaves that user's session stored.</summary>
        protected string Start(int? userId = null, bool introDone = true)
        {
            Phone.Init();
            DependencyService.Register<ISaveAndLoad, SaveAndLoad>();
            if (introDone)
                FileManager.SetIntroduccionOk();
            if (userId != null)
                FileManager.WriteInfoUsuario(Store.LoginJson(Store.User(userId.Value)).ToJsonString().Replace("{base}", Server.Urls.First() + "/"));
            MainActivity.OnCreate();
            return TextScreen.Render();
        }

        protected static string Do(string command)
        {
            return TextScreen.Execute(command);
        }

        public void Dispose()
        {
            Server.StopAsync().GetAwaiter().GetResult();
            Directory.Delete(DataFolder, true);
        }
    }
}
