/*
 * Exercises the pointcut model without a weaver. One method execution pointcut carrying one advice
 * is put into a PointCutDefinitions and queried for two members and two times. The definitions are
 * then injected into a hand-built join point table and removed again, with the table and the
 * injected-advice count printed after each step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Caller;
using Interfaces;
using PointCut;

namespace Examples
{
	// Plays the weaver's part with the pointcut model.
	public class Program
	{
		public static void Main()
		{
			// A method execution pointcut on Write* of any FTP* class in FTP.Server, before and after.
			MethodExecution pointcut = new MethodExecution(new ArrayList { "before", "after" }, "*", "FTP.Server", "FTP*", "Write*", "*");
			pointcut.SetId("writes");
			Advice advice = new Advice("cipher", "FTPAspect", "FTP.Aspect.Cipher", "Encrypt", 1, "example", TypeOfInjection.DYNAMIC);
			pointcut.AddAdvice(advice);
			PointCutDefinitions definitions = new PointCutDefinitions();
			definitions.AddJoinPoint(pointcut);

			// ReadControl is a member name outside the Write* pattern, queried alongside one
			// inside it.
			foreach (string member in new string[] { "WriteControl", "ReadControl" })
				Console.WriteLine("FTP.Server.FTPConnectionHandler." + member + " before: " + definitions.ToBeInjected("FTP.Server", "FTPConnectionHandler", member, "MethodExecution", Interfaces.Time.BEFORE));
			// AROUND is queried against a pointcut declared only for before and after.
			Console.WriteLine("FTP.Server.FTPConnectionHandler.WriteControl around: " + definitions.ToBeInjected("FTP.Server", "FTPConnectionHandler", "WriteControl", "MethodExecution", Interfaces.Time.AROUND));

			// The join point table: type -> namespace -> class -> member -> time -> advices.
			Hashtable members = new Hashtable();
			// Each member gets only before and after lists, and Print walks this same members
			// table, so what Inject adds or removes there shows in the output.
			foreach (string member in new string[] { "WriteControl", "ReadControl" })
				members[member] = new Hashtable { { "before", new ArrayList() }, { "after", new ArrayList() } };
			Hashtable table = new Hashtable { { "MethodExecution", new Hashtable { { "FTP.Server", new Hashtable { { "FTPConnectionHandler", members } } } } } };
			Dictionary<string, AdviceInyected> injected = new Dictionary<string, AdviceInyected>();

			definitions.Inject(ref table, false, ref injected);
			Print("After injecting", members, injected);
			// The same call with true for unset takes out what the first call put in.
			definitions.Inject(ref table, true, ref injected);
			Print("After removing", members, injected);
		}

		private static void Print(string title, Hashtable members, Dictionary<string, AdviceInyected> injected)
		{
			Console.WriteLine(title + " (" + injected.Count + " injected):");
			foreach (DictionaryEntry member in members)
				foreach (DictionaryEntry time in (Hashtable)member.Value)
					Console.WriteLine("  FTPConnectionHandler." + member.Key + " " + time.Key + ": " + string.Join(", ", ((ArrayList)time.Value).ToArray()));
		}
	}
}
