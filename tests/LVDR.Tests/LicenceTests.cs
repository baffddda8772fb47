using System;
using System.IO;
using DorleVo;
using Xunit;

namespace LVDR.Tests {
  public class LicenceTests {
    [Fact]
    public void ConnectIsRefusedAndTheErrorTextIsCopied() {
      Interface.SetCredentials("admin", "secret");
      var output = new StringWriter();
      TextWriter previous = Console.Out;
      // Connect writes its error to the console, so output is captured here. It is restored in
      // finally even when the assertion fails.
      Console.SetOut(output);
      try {
        Assert.False(Interface.Connect("127.0.0.1"));
      } finally {
        Console.SetOut(previous);
      }
      Assert.Contains("refused the connection to https://127.0.0.1:4411", output.ToString());
      // Without a connection the licensed VM count is 0.
      Assert.Equal(0, Interface.GetLicensedVMs(3, 42));
    }
  }
}
