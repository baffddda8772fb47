// Stand-in for the datastore file access of the vCenter and ESX servers: HTTPS GET/PUT of
// /folder/<path>?dcPath=<datacenter>&dsName=<datastore> on each loopback address of the data file, with a session cookie.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;

namespace Vim25Api {
  static class FileServer {
    internal static void Start(IEnumerable<string> addresses) {
      var cert = Cert("localhost");
      foreach (var a in addresses) {
        var l = new TcpListener(IPAddress.Parse(a), 443);
        try {
          l.Start();
        }
        catch (SocketException) {
          continue;
        }
        new Thread(() => { while (true) { var c = l.AcceptTcpClient(); ThreadPool.QueueUserWorkItem(_ => Serve(c, a, cert)); } }) { IsBackground = true }.Start();
      }
    }

    static byte[] D(int tag, params byte[][] parts) {
      var b = parts.SelectMany(p => p).ToArray();
      var len = b.Length < 128 ? new[] { (byte)b.Length } : new byte[] { 0x82, (byte)(b.Length >> 8), (byte)b.Length };
      return new[] { (byte)tag }.Concat(len).Concat(b).ToArray();
    }

    static byte[] Int(byte[] v) { return D(2, v[0] >= 128 ? new byte[] { 0 }.Concat(v).ToArray() : v); }

    // A self-signed X.509 certificate, DER-encoded by hand (Mono has no CertificateRequest).
    static X509Certificate2 Cert(string cn) {
      var rsa = new RSACryptoServiceProvider(2048);
      var k = rsa.ExportParameters(false);
      var alg = D(0x30, new byte[] { 6, 9, 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 1, 1, 0x0B, 5, 0 });
      var name = D(0x30, D(0x31, D(0x30, new byte[] { 6, 3, 0x55, 4, 3 }, D(0x0C, Encoding.UTF8.GetBytes(cn)))));
      Func<DateTime, byte[]> time = d => D(0x17, Encoding.ASCII.GetBytes(d.ToUniversalTime().ToString("yyMMddHHmmss") + "Z"));
      var tbs = D(0x30, Int(BitConverter.GetBytes(DateTime.Now.Ticks).Reverse().ToArray()), alg, name, D(0x30, time(DateTime.Now.AddDays(-1)), time(DateTime.Now.AddYears(10))), name,
        D(0x30, D(0x30, new byte[] { 6, 9, 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 1, 1, 1, 5, 0 }), D(3, new byte[] { 0 }, D(0x30, Int(k.Modulus), Int(k.Exponent)))));
      return new X509Certificate2(D(0x30, tbs, alg, D(3, new byte[] { 0 }, rsa.SignData(tbs, "SHA256")))).CopyWithPrivateKey(rsa);
    }

    static string Line(Stream s) {
      var b = new List<byte>();
      for (int c; (c = s.ReadByte()) >= 0 && c != '\n';) if (c != '\r') b.Add((byte)c);
      return Encoding.UTF8.GetString(b.ToArray());
    }

    static void Serve(TcpClient client, string address, X509Certificate2 cert) {
      using (client)
        try {
          var s = new SslStream(client.GetStream());
          s.AuthenticateAsServer(cert, false, SslProtocols.Tls12 | SslProtocols.Tls11 | SslProtocols.Tls, false);
          var req = Line(s).Split(' ');
          var h = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
          for (string l; (l = Line(s)) != "";) h[l.Substring(0, l.IndexOf(':'))] = l.Substring(l.IndexOf(':') + 1).Trim();
          var url = new Uri("https://" + address + req[1]);
          var q = url.Query.TrimStart('?').Split('&').Where(x => x.Contains("=")).ToDictionary(x => x.Substring(0, x.IndexOf('=')), x => Uri.UnescapeDataString(x.Substring(x.IndexOf('=') + 1)));
          var cookie = h.ContainsKey("Cookie") ? h["Cookie"].Split(';').Select(x => x.Trim()).FirstOrDefault(x => x.StartsWith("vim_session=")) : null;
          string ds, dc, file = null;
          int code = 200;
          byte[] body = new byte[0];
          if (!Inventory.Valid(cookie == null ? null : cookie.Substring(12), address)) code = 401;
          else if (!url.AbsolutePath.StartsWith("/folder/") || !q.TryGetValue("dsName", out ds) || !q.TryGetValue("dcPath", out dc) || dc != "ha-datacenter" && !Inventory.HasDatacenter(dc)) code = 404;
          else
            try {
              file = Inventory.LocalPath("[" + ds + "] " + Uri.UnescapeDataString(url.AbsolutePath.Substring(8)));
            }
            catch (Exception) {
              code = 404;
            }
          // Any method other than PUT, HEAD included, is answered like GET with the file as body,
          // unlike HTTP servers, which send no body for HEAD.
          if (code == 200 && req[0] == "PUT") {
            if (h.ContainsKey("Expect")) s.Write(Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n"), 0, 25);
            var data = new byte[long.Parse(h["Content-Length"])];
            for (int r = 0, k; r < data.Length && (k = s.Read(data, r, data.Length - r)) > 0; r += k) ;
            code = File.Exists(file) ? 200 : 201;
            File.WriteAllBytes(file, data);
          }
          else if (code == 200 && File.Exists(file)) body = File.ReadAllBytes(file);
          else if (code == 200) code = 404;
          // (HttpStatusCode)code gives the enum name as the reason phrase, e.g. "NotFound" or
          // "OK", where HTTP servers send the standard phrase such as "Not Found".
          var head = Encoding.ASCII.GetBytes("HTTP/1.1 " + code + " " + (HttpStatusCode)code + "\r\nContent-Length: " + body.Length + "\r\nContent-Type: application/octet-stream\r\nConnection: close\r\n\r\n");
          s.Write(head, 0, head.Length);
          s.Write(body, 0, body.Length);
          s.Flush();
        }
        catch (Exception) {
        }
    }
  }
}
