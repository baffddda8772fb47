// Stand-in for SharpSSH's Tamir.SharpSsh.jsch.JSchException, raised by SshLib.SshComm when a login fails.
using System;

namespace Tamir.SharpSsh.jsch {
  public class JSchException : Exception {
    public JSchException(string message, Exception inner) : base(message, inner) {
    }
  }
}
