using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Evaluation.Memory;
using Interfaces;
using PointCut;
using Xml2PointCut;
using Xunit;

namespace Tests
{
	public class ControllerTests
	{
		private static Process Start(string exe, string folder)
		{
			// Run through mono with a full path, since the working directory is changed to the
			// given folder.
			ProcessStartInfo info = new ProcessStartInfo("mono", Path.GetFullPath(exe));
			info.WorkingDirectory = folder;
			info.UseShellExecute = false;
			info.RedirectStandardInput = true;
			info.RedirectStandardOutput = true;
			return Process.Start(info);
		}

		[Fact]
		public void ControllerSwitchesTheAspectInItsClients()
		{
			// A fresh folder per run, so the aspect.xml checked below can only be this client's.
			string folder = Path.Combine(Path.GetTempPath(), "velveto-" + Guid.NewGuid());
			Directory.CreateDirectory(folder);
			Process server = Start("DNSServer.exe", Directory.GetCurrentDirectory());
			try
			{
				Assert.Equal("Server running ...", server.StandardOutput.ReadLine());
				// The client starts only after the banner and a short pause.
				System.Threading.Thread.Sleep(500);
				Process client = Start("VELVETOClient.exe", folder);
				Assert.Equal("Process " + client.Id + " connected", server.StandardOutput.ReadLine());

				server.StandardInput.WriteLine("enable");
				// The server prints the client's answer after "Recibido: ".
				Assert.Equal("Recibido: ok", server.StandardOutput.ReadLine());
				Assert.Contains("FTP.Aspect.Cipher", File.ReadAllText(Path.Combine(folder, "aspect.xml")));
				server.StandardInput.WriteLine("disable");
				Assert.Equal("Recibido: ok", server.StandardOutput.ReadLine());
				Assert.False(File.Exists(Path.Combine(folder, "aspect.xml")));

				server.StandardInput.WriteLine("exit");
				Assert.True(client.WaitForExit(10000));
				Assert.True(server.WaitForExit(10000));
			}
			finally
			{
				// Killed here so a failed assertion does not leave the server running.
				if (!server.HasExited)
					server.Kill();
				Directory.Delete(folder, true);
			}
		}

		[Fact]
		public void TheCipherAspectLoadsIntoThePointcutModel()
		{
			AspectDefinitions definitions = new Processor().process("Aspect.Cipher.xml", File.ReadAllText("Aspect.Cipher.xml"), false);
			PointCutDefinitions pointcuts = definitions.getPointCutDefinitions();
			// Only the dynamic advices are listed, in file order.
			Assert.Equal(new string[] { "Encrypt", "Decrypt" }, definitions.GetAdviceDefinitions(TypeOfInjection.DYNAMIC).Cast<Advice>().Select(a => a.GetId()).ToArray());
			Assert.Equal("Encrypt", ((Advice)Assert.Single(pointcuts.GetAdviceList("FTP.Server", "FTPConnectionHandler", "WriteControl", "MethodExecution", Interfaces.Time.BEFORE, TypeOfInjection.DYNAMIC))).GetId());
			Assert.Equal("Decrypt", ((Advice)Assert.Single(pointcuts.GetAdviceList("FTP.NET", "FTPItem", "ReadReply", "MethodExecution", Interfaces.Time.BEFORE, TypeOfInjection.DYNAMIC))).GetId());
		}

		[Fact]
		public void ProcessInfoPrintsTheFiguresOfAProcess()
		{
			TextWriter console = Console.Out;
			StringWriter output = new StringWriter();
			Console.SetOut(output);
			try
			{
				// A 0.3 s child: the run time must be at least 300 ms and each memory figure above
				// zero.
				new HiPerfMemory().ProcessInfo("sleep", "0.3");
			}
			finally
			{
				// Console output is restored even if ProcessInfo throws.
				Console.SetOut(console);
			}
			string text = output.ToString();
			foreach (string figure in new string[] { "Peak working set", "Peak virtual memory", "Peak private memory" })
				Assert.Matches(figure + @": [1-9]\d* bytes", text);
			Assert.True(int.Parse(Regex.Match(text, @"Run time: (\d+)").Groups[1].Value) >= 300);
		}
	}
}
