using System.IO;
using Interfaces;
using PointCut;
using Xml2PointCut;
using Xunit;

namespace Tests
{
	public class Xml2PointCutTests
	{
		/// <summary>
		/// Both process overloads must yield this model from prueba_todo.xml: six join points with
		/// these ids.
		/// </summary>
		private static void AssertSampleModel(AspectDefinitions definitions)
		{
			PointCutDefinitions pointcuts = definitions.getPointCutDefinitions();
			Assert.Equal(6, pointcuts.GetJoinPointList().Count);
			Assert.IsType<MethodCall>(pointcuts.GetJoinPointId("pcMethodCall"));
			Assert.IsType<MethodExecution>(pointcuts.GetJoinPointId("pcMethodExecution"));
			Assert.IsType<ConstructorCall>(pointcuts.GetJoinPointId("pcConstructorCall"));
			Assert.IsType<ConstructorExecution>(pointcuts.GetJoinPointId("pcConstructorExecution"));
			Assert.IsType<FieldReference>(pointcuts.GetJoinPointId("pcGet"));
			Assert.IsType<FieldSet>(pointcuts.GetJoinPointId("pcSet"));

			// Times and patterns: a wildcard, or, and, not.
			JoinPoint call = pointcuts.GetJoinPointId("pcMethodCall");
			Assert.True(call.ToBeInjected("FTP.Server", "FTPConnectionHandler", "ReadControl", "MethodCall", Interfaces.Time.AFTER));
			Assert.False(call.ToBeInjected("FTP.Server", "FTPConnectionHandler", "ReadControl", "MethodCall", Interfaces.Time.AROUND));
			JoinPoint execution = pointcuts.GetJoinPointId("pcMethodExecution");
			Assert.True(execution.ToBeInjected("FTP.NET", "FTPItem", "Quit", "MethodExecution", Interfaces.Time.AROUND));
			// The class pattern excludes FTPNET.
			Assert.False(execution.ToBeInjected("FTP.NET", "FTPNET", "Quit", "MethodExecution", Interfaces.Time.AROUND));
			// The namespace does not match.
			Assert.False(execution.ToBeInjected("Other", "FTPItem", "Quit", "MethodExecution", Interfaces.Time.AROUND));
			Assert.True(pointcuts.GetJoinPointId("pcConstructorExecution").ToBeInjected("FTP.Server", "FTPServer", ".ctor", "ConstructorExecution", Interfaces.Time.AFTER));
			Assert.False(pointcuts.GetJoinPointId("pcConstructorExecution").ToBeInjected("FTP.NET", "FTPItem", ".ctor", "ConstructorExecution", Interfaces.Time.AFTER));
			Assert.True(pointcuts.GetJoinPointId("pcSet").ToBeInjected("namespace vacio", "Counter", "total", "FieldSet", Interfaces.Time.AFTER));
			Assert.False(pointcuts.GetJoinPointId("pcSet").ToBeInjected("namespace vacio", "Counter", "count", "FieldSet", Interfaces.Time.AFTER));

			// Advices: the dynamic one by its own pointcut and a reference, the static one by references only.
			Advice encrypt = (Advice)Assert.Single(definitions.GetAdviceDefinitions(TypeOfInjection.DYNAMIC));
			// The decrypt advice is STATIC_COMPILER, not STATIC.
			Advice decrypt = (Advice)Assert.Single(definitions.GetAdviceDefinitions(TypeOfInjection.STATIC_COMPILER));
			Assert.Equal("Encrypt", encrypt.GetId());
			Assert.Equal(TypeOfInjection.DYNAMIC, encrypt.toBeInjected("FTP.Server", "FTPConnectionHandler", "WriteControl", "MethodExecution", Interfaces.Time.BEFORE));
			// Encrypt matches the WriteControl execution but not the ReadControl call.
			Assert.Equal(TypeOfInjection.UNSETED, encrypt.toBeInjected("FTP.Server", "FTPConnectionHandler", "ReadControl", "MethodCall", Interfaces.Time.BEFORE));
			// pcMethodCall references encrypt, and pcGet references no advice.
			Assert.Equal(new object[] { encrypt }, call.GetAdviceList().ToArray());
			Assert.Empty(pointcuts.GetJoinPointId("pcGet").GetAdviceList());
			Assert.Contains("FieldReference", decrypt.joinPoint);
		}

		[Fact]
		public void ProcessLoadsTheSampleFile()
		{
			// The file is looked up relative to the current directory of the test run.
			AssertSampleModel(new Processor().process("prueba_todo.xml"));
		}

		[Fact]
		public void ProcessBuildsTheSameModelFromAString()
		{
			AssertSampleModel(new Processor().process("prueba_todo.xml", File.ReadAllText("prueba_todo.xml"), false));
		}

		[Fact]
		public void AFileThatBreaksTheSchemaGivesNull()
		{
			string path = Path.GetTempFileName();
			// A time outside the schema makes process return null instead of throwing.
			File.WriteAllText(path, File.ReadAllText("prueba_todo.xml").Replace("<time>around</time>", "<time>never</time>"));
			Assert.Null(new Processor().process(path));
			// A namespace that no schema covers.
			File.WriteAllText(path, File.ReadAllText("prueba_todo.xml").Replace("urn:gramaticapointcuts-schema", "urn:other"));
			Assert.Null(new Processor().process(path));
			File.Delete(path);
		}
	}
}
