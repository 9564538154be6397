/*
 * Shared helpers for the test classes. TestData locates the sample package under data/package in
 * the test output folder and makes fresh temporary folders and copies of the package, so tests can
 * alter files without touching the original. It also finds a loopback port with nothing listening
 * on it and captures what the tool's log file gains during an action. DeviceWebServer runs an
 * HttpListener on such a port on a background thread, replies with the configured status JSON and
 * records the path, content type and body of every request for the tests to inspect.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Evritor.CommonServices.Tests
{
    internal static class TestData
    {
        public static readonly string Package = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "package");

        public static string NewFolder()
        {
            // A GUID in the name keeps each call's folder unique.
            string folder = Path.Combine(Path.GetTempPath(), "evritor-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static string CopyOfPackage()
        {
            string folder = NewFolder();
            foreach (string file in Directory.GetFiles(Package))
            {
                // Only top-level files are copied; subfolders of the package would be left out.
                File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
            }
            return folder;
        }

        public static string FreeLoopbackAddress()
        {
            // Port 0 lets the system pick a free port, and the listener is stopped at once, so
            // nothing answers on that port until a test binds it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return "127.0.0.1:" + port;
        }

        // Everything the tool's log file gains while the action runs.
        public static string LogLinesWrittenBy(Action action)
        {
            // This is the working folder the tool itself uses, so the helper reads the tool's real
            // log file.
            string logFile = Path.Combine(UpgradeUtility.EFMTPaths.GetEFMTWorkingFolder(@"Evritor\EvritorFirmwareManagementTool"), "EFMTLog.txt");
            // The length before the action marks where new text starts, and a missing file counts
            // as empty. The action must leave the file in existence, because it is then opened
            // without being created.
            long before = File.Exists(logFile) ? new FileInfo(logFile).Length : 0;
            action();
            // ReadWrite sharing lets the file be read while the tool's logger may still hold it
            // open.
            using (var stream = new FileStream(logFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                stream.Seek(before, SeekOrigin.Begin);
                return new StreamReader(stream).ReadToEnd();
            }
        }
    }

    /// <summary>A device's web server on 127.0.0.1: answers /status?fmt=json with StatusJson and records each request.</summary>
    internal sealed class DeviceWebServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();

        public string Address { get; }
        public string StatusJson { get; set; }
        public List<string> Paths { get; } = new List<string>();
        public string LastContentType { get; private set; }
        public byte[] LastBody { get; private set; }

        public DeviceWebServer(string statusJson)
        {
            StatusJson = statusJson;
            Address = TestData.FreeLoopbackAddress();
            listener.Prefixes.Add("http://" + Address + "/");
            listener.Start();
            // The thread runs in the background, so a thread blocked in GetContext does not keep
            // the test process alive.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    // Close in Dispose makes this call throw, which ends the thread.
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                var body = new MemoryStream();
                // The body is read before replying, so uploads can be inspected afterwards.
                context.Request.InputStream.CopyTo(body);
                // The three updates share one lock, so the path, content type and body always
                // belong to the same request.
                lock (Paths)
                {
                    Paths.Add(context.Request.Url.AbsolutePath);
                    LastContentType = context.Request.ContentType;
                    LastBody = body.ToArray();
                }
                // Only /status gets the JSON; any other path, such as the reset or upload path,
                // gets an empty reply.
                byte[] answer = System.Text.Encoding.UTF8.GetBytes(context.Request.Url.AbsolutePath == "/status" ? StatusJson : "");
                context.Response.OutputStream.Write(answer, 0, answer.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
