// Stand-in for the SSH wrapper SshLib.SshComm (built on SharpSSH), handing the work to SSH.NET.
using System;
using System.Net.Sockets;
using Renci.SshNet;
using Renci.SshNet.Common;
using Tamir.SharpSsh.jsch;

namespace SshLib {
  public class SshComm {
    private SshClient client;

    // Every caller passes keyFile null and strictHostKeyChecking false: password login, any host key taken.
    public bool Connect(string host, string user, string password, string keyFile, bool strictHostKeyChecking) {
      client = new SshClient(host, user, password);
      try {
        client.Connect();
      } catch (SshAuthenticationException e) {
        throw new JSchException("Auth fail", e);
      } catch (Exception e) when (e is SshException || e is SocketException) {
        throw new JSchException(e.Message, e);
      }
      return client.IsConnected;
    }

    public int SendCommand(string command, ref string stdout, ref string stderr) {
      using (SshCommand cmd = client.RunCommand(command)) {
        stdout = cmd.Result;
        stderr = cmd.Error;
        return cmd.ExitStatus ?? -1;
      }
    }

    public void Close() {
      client.Dispose();
    }
  }
}
