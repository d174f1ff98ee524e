// The program as the tests start it: one stand-in server on a free loopback port, a fresh app-data folder
// for each start, the real MainActivity launched through the start program, and the text screen to drive it.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NorroTec.Tests
{
    public sealed class ServerFixture : IDisposable
    {
        static ServerFixture shared;
        readonly Process process;
        public string Address { get; }

        public static ServerFixture Shared => shared ??= new ServerFixture();

        ServerFixture()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var root = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "NorroTec.slnx"))) root = Path.GetDirectoryName(root.TrimEnd('/'));
            var dll = Directory.GetFiles(Path.Combine(root, "stubs/Server/bin"), "NorroTec.StandInServer.dll", SearchOption.AllDirectories).First();
            process = Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\" {port}") { RedirectStandardOutput = true, UseShellExecute = false });
            process.StandardOutput.ReadLine();
            // The server prints its address before it listens: wait until it takes connections.
            for (var until = DateTime.Now.AddSeconds(30); ; System.Threading.Thread.Sleep(100))
            {
                try { using var client = new TcpClient("127.0.0.1", port); break; }
                catch (SocketException) when (DateTime.Now < until) { }
            }
            Address = $"http://127.0.0.1:{port}";
            AppDomain.CurrentDomain.ProcessExit += (s, e) => Dispose();
        }

        public void Dispose()
        {
            if (!process.HasExited) process.Kill();
        }
    }

    /// <summary>Starts the program on a fresh app-data folder (or the one given, to start it again) and returns its screen.</summary>
    public static class App
    {
        public static string DataFolder { get; private set; }

        public static TextScreen Start(string dataFolder = null, string deepLink = null)
        {
            DataFolder = dataFolder ?? Directory.CreateTempSubdirectory("norrotec").FullName;
            Environment.SetEnvironmentVariable("NORROTEC_APPDATA", DataFolder);
            NorroTec.Start.Program.Launch(ServerFixture.Shared.Address, deepLink);
            return TextScreen.Current;
        }

        /// <summary>Waits until the condition holds; the screen is the failure message.</summary>
        public static void Wait(TextScreen screen, Func<bool> condition) => Assert.True(Forms.WaitUntil(condition), screen.Render());

        /// <summary>Waits for the first line holding the text (of the kind given) and returns it.</summary>
        public static ScreenLine WaitFor(TextScreen screen, string text, string kind = null)
        {
            ScreenLine line = null;
            Wait(screen, () => (line = screen.Find(text, kind)) != null);
            return line;
        }

        /// <summary>The QR code as the camera would see it: a grey PNG image of the code.</summary>
        public static string QrImage(string text)
        {
            var matrix = new ZXing.QrCode.QRCodeWriter().encode(text, ZXing.BarcodeFormat.QR_CODE, 300, 300);
            var path = Path.Combine(Directory.CreateTempSubdirectory("qr").FullName, "code.png");
            var pixels = new byte[matrix.Width * matrix.Height];
            for (int y = 0; y < matrix.Height; y++)
                for (int x = 0; x < matrix.Width; x++) pixels[y * matrix.Width + x] = matrix[x, y] ? (byte)0 : (byte)255;
            using var file = File.Create(path);
            new StbImageWriteSharp.ImageWriter().WritePng(pixels, matrix.Width, matrix.Height, StbImageWriteSharp.ColorComponents.Grey, file);
            return path;
        }

        /// <summary>Types user, password and PIN on the login page shown and taps "Entrar".</summary>
        public static TextScreen SignIn(this TextScreen screen, string user, string password, string pin = "NORROTEC")
        {
            screen.Type(screen.Find("Identificação", "entry").Number, user);
            screen.Type(screen.Find("Senha", "entry").Number, password);
            screen.Type(screen.Find("PIN", "entry").Number, pin);
            screen.Tap(screen.Find("Entrar", "button").Number);
            return screen;
        }

        /// <summary>Starts the program and logs in as the plain user; the main page is shown.</summary>
        public static TextScreen Login(string user = "ana.souza", string password = "senha123")
        {
            var screen = Start().SignIn(user, password);
            Assert.True(Forms.WaitUntil(() => screen.Find("Início", "title") != null), screen.Render());
            return screen;
        }
    }
}
