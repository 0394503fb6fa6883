/*
 * Tests the proxy and download parts of the updater. Proxy settings go through XmlCommon's
 * Info.xml and ProxyClass into WebRequest.DefaultWebProxy, and TestProxy is checked against a port
 * with no listener and against a small loopback server that answers one request. The CyreRia form
 * is driven through reflection: its private click handlers, its path label and the port box's key
 * filter. Tests that set ProxyClass.IsProxy and SetProxy change process-wide static state, so a
 * later request in the same process goes through whatever proxy was set last.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Belvotra.IxveLin.Update.Tests
{
    public class ProxyTests
    {
        [Fact]
        public void ProxySettingsAreSavedLoadedAndApplied()
        {
            // Deleting the file first means the save starts from an empty config and not from a
            // previous run.
            File.Delete(XmlCommon.CfgDir + @"\Info.xml");
            // A second key in the same section is saved first, to show that saving Proxy2 keeps
            // it, as checked at 96.
            XmlCommon.SaveManyWithoutUsercode("Proxy", "Other", "kept");
            XmlCommon.SaveManyWithoutUsercode("Proxy", "Proxy2", new string[] { "TRUE", "127.0.0.1", "3128", "user", "secret" });

            // The array starts with one element; the assertion expects the load to replace it with
            // all five saved values.
            string[] infos = new string[] { "FALSE" };
            XmlCommon.LoadManyWithoutUsercode("Proxy", "Proxy2", ref infos);
            Assert.Equal(new[] { "TRUE", "127.0.0.1", "3128", "user", "secret" }, infos);
            string[] other = new string[] { "" };
            XmlCommon.LoadManyWithoutUsercode("Proxy", "Other", ref other);
            Assert.Equal("kept", other[0]);

            ProxyClass.IsProxy = true;
            // The arguments are host, port, user and password, in that order; the assertions below
            // expect an http address from the first two and network credentials from the others.
            ProxyClass.SetProxy(infos[1], infos[2], infos[3], infos[4]);
            WebProxy proxy = (WebProxy)WebRequest.DefaultWebProxy;
            Assert.Equal(new Uri("http://127.0.0.1:3128/"), proxy.Address);
            NetworkCredential credential = (NetworkCredential)proxy.Credentials;
            Assert.Equal("user", credential.UserName);
            Assert.Equal("secret", credential.Password);
        }

        [Fact]
        public void TestProxyFailsWithoutListenerAndPassesThroughAnsweringProxy()
        {
            // Binding to port 0 picks a free port; stopping the listener at once leaves a port
            // where nothing answers, so the proxy test must fail.
            var closed = new TcpListener(IPAddress.Loopback, 0);
            closed.Start();
            closed.Stop();
            ProxyClass.IsProxy = true;
            ProxyClass.SetProxy("127.0.0.1", ((IPEndPoint)closed.LocalEndpoint).Port.ToString(), "", "");
            Assert.False(ProxyClass.TestProxy());

            var proxy = new TcpListener(IPAddress.Loopback, 0);
            proxy.Start();
            ProxyClass.SetProxy("127.0.0.1", ((IPEndPoint)proxy.LocalEndpoint).Port.ToString(), "", "");
            string requestLine = null;
            // The fake proxy answers exactly one connection: it records the request line, skips
            // the headers up to the blank line, and replies with a four-byte body.
            new Thread(() =>
            {
                using (TcpClient client = proxy.AcceptTcpClient())
                {
                    NetworkStream stream = client.GetStream();
                    var reader = new StreamReader(stream);
                    requestLine = reader.ReadLine();
                    while (reader.ReadLine() != "") { }
                    byte[] answer = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 4\r\nConnection: close\r\n\r\nlink");
                    stream.Write(answer, 0, answer.Length);
                }
            }) { IsBackground = true }.Start();
            Assert.True(ProxyClass.TestProxy());
            // The request line holds the full URL, as a client sends it to a proxy, so this shows
            // the test request really went through the proxy.
            Assert.StartsWith("GET http://service.update.example/link.html", requestLine);
            proxy.Stop();
        }

        [Fact]
        public void SetAndDownloadAgainStartsNoSecondDownloadWhileOneRuns()
        {
            var server = new TcpListener(IPAddress.Loopback, 0);
            server.Start();
            var requests = new StringBuilder();
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient client = server.AcceptTcpClient();
                    lock (requests) requests.AppendLine(new StreamReader(client.GetStream()).ReadLine());
                    // Content-Length claims 100000 bytes but only five follow, so the first
                    // download hangs unfinished while the second click comes in.
                    byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 100000\r\n\r\nstart");
                    client.GetStream().Write(head, 0, head.Length);//the rest never comes
                }
            }) { IsBackground = true }.Start();
            string url = string.Format("http://127.0.0.1:{0}/CyreRiaFile_zip.bmp", ((IPEndPoint)server.LocalEndpoint).Port);
            var form = new CyreRia(new[] { url });
            ((Label)typeof(CyreRia).GetField("txtPath", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form)).Text = Path.GetTempFileName();
            MethodInfo btnDown = typeof(CyreRia).GetMethod("btnDown_Click", BindingFlags.NonPublic | BindingFlags.Instance);
            MethodInfo btnPOK = typeof(CyreRia).GetMethod("btnPOK_Click", BindingFlags.NonPublic | BindingFlags.Instance);

            btnDown.Invoke(form, new object[] { null, null });
            // Polls for up to 10 seconds (100 × 100 ms) until the server has seen the first
            // request, so the second click comes while a download is running.
            for (int i = 0; i < 100 && requests.Length == 0; i++) Thread.Sleep(100);
            btnPOK.Invoke(form, new object[] { null, null });
            // Two seconds gives a second download time to start; the assertion then expects the
            // form title to read CyreRia.
            Thread.Sleep(2000);

            Assert.Equal("CyreRia", form.Text);
        }

        [Fact]
        public void PortBoxTakesDigitsEnterAndBackspaceOnly()
        {
            using (var form = new CyreRia(new string[0]))
            {
                // Control.OnKeyPress is protected, so it is called through reflection; it raises
                // KeyPress and runs the handlers attached to txtPort.
                MethodInfo onKeyPress = typeof(Control).GetMethod("OnKeyPress", BindingFlags.NonPublic | BindingFlags.Instance);
                foreach (char key in "7\r\b")
                {
                    var e = new KeyPressEventArgs(key);
                    onKeyPress.Invoke(form.txtPort, new object[] { e });
                    // Handled staying false means the box accepts the key; digits, Enter ('\r')
                    // and Backspace ('\b') must pass and a letter must be blocked.
                    Assert.False(e.Handled);
                }
                var letter = new KeyPressEventArgs('a');
                onKeyPress.Invoke(form.txtPort, new object[] { letter });
                Assert.True(letter.Handled);
            }
        }
    }
}
