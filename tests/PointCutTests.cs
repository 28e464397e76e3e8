using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Caller;
using Interfaces;
using PointCut;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The comprobarStaticDynamic test finds these methods and fields by name through reflection,
	/// so the names must stay as they are.
	/// </summary>
	public class Target
	{
		public int a, b, c, d;
		public void A() { }
		public void B() { }
		public void C() { }
		public void D() { }
	}

	public class PointCutTests
	{
		/// <summary>
		/// Only used as a value in the executors dictionary.
		/// </summary>
		private class Executor : IExecute { }

		private static Pattern Either(string left, string right)
		{
			return new Or(new Identifier(left), new Identifier(right));
		}

		private static Advice DynamicAdvice(string id)
		{
			// Dynamic, because AddAdvice drops advices of other kinds.
			return new Advice(id, "FTPAspect", "FTP.Aspect.Cipher", "Encrypt", 1, "test", TypeOfInjection.DYNAMIC);
		}

		[Fact]
		public void PatternsMatchExactlyByWildcardAndCombined()
		{
			Assert.True(new Identifier("FTPItem").check("FTPItem"));
			Assert.False(new Identifier("FTPItem").check("FTPItem2"));
			// A wildcard pattern is not anchored.
			Assert.True(new Identifier("FTP*").check("MyFTPItem"));
			// Matching is case-sensitive.
			Assert.False(new Identifier("FTP*").check("Ftp"));
			// Brackets in a pattern are taken literally.
			Assert.True(new Identifier("System.Int32[]").check("System.Int32[]"));
			// The dot is literal, not any character.
			Assert.False(new Identifier("System.*").check("SystemXInt32"));
			Assert.True(new And(new Identifier("FTP*"), new Not(new Identifier("FTPNET"))).check("FTPItem"));
			Assert.False(new And(new Identifier("FTP*"), new Not(new Identifier("FTPNET"))).check("FTPNET"));
			Assert.True(Either("Login", "Quit").check("Quit"));
			Assert.False(Either("Login", "Quit").check("NoOp"));
		}

		[Fact]
		public void TimeTakesOnlyTheLowercaseWords()
		{
			// Only lowercase words set a time, so "BEFORE" is ignored.
			PointCut.Time time = new PointCut.Time(new ArrayList { "after", "around", "BEFORE" });
			Assert.True(time.GetAfter());
			Assert.True(time.GetAround());
			Assert.False(time.GetBefore());
		}

		[Fact]
		public void EachJoinPointKindAnswersToBeInjected()
		{
			// Besides the names, ToBeInjected also checks the join point kind string and the time.
			MethodCall call = new MethodCall(new ArrayList { "before" }, "*", "FTP.NET", "FTP*", "Login", "*");
			Assert.True(call.ToBeInjected("FTP.NET", "FTPItem", "Login", "MethodCall", Interfaces.Time.BEFORE));
			Assert.False(call.ToBeInjected("FTP.NET", "FTPItem", "Login", "MethodExecution", Interfaces.Time.BEFORE));
			Assert.False(call.ToBeInjected("FTP.NET", "FTPItem", "Login", "MethodCall", Interfaces.Time.AFTER));
			Assert.False(call.ToBeInjected("FTP.NET", "FTPItem", "Quit", "MethodCall", Interfaces.Time.BEFORE));
			Assert.False(call.ToBeInjected("FTP.Server", "FTPItem", "Login", "MethodCall", Interfaces.Time.BEFORE));

			// A constructor join point does not look at the member name.
			ConstructorExecution constructor = new ConstructorExecution(new ArrayList { "after" }, new Identifier("FTP.NET"), new Identifier("FTPItem"), null);
			Assert.True(constructor.ToBeInjected("FTP.NET", "FTPItem", "anything", "ConstructorExecution", Interfaces.Time.AFTER));
			Assert.False(constructor.ToBeInjected("FTP.NET", "FTPQueue", ".ctor", "ConstructorExecution", Interfaces.Time.AFTER));
			// A ConstructorCall does not answer to the "ConstructorExecution" kind.
			Assert.False(new ConstructorCall(new ArrayList { "after" }, new Identifier("FTP.NET"), new Identifier("FTPItem"), null).ToBeInjected("FTP.NET", "FTPItem", ".ctor", "ConstructorExecution", Interfaces.Time.AFTER));

			// A field join point checks it.
			FieldSet set = new FieldSet(new ArrayList { "around" }, new Identifier("System.Int32"), new Identifier("namespace vacio"), new Identifier("Counter"), new Identifier("count"));
			Assert.True(set.ToBeInjected("namespace vacio", "Counter", "count", "FieldSet", Interfaces.Time.AROUND));
			Assert.False(set.ToBeInjected("namespace vacio", "Counter", "total", "FieldSet", Interfaces.Time.AROUND));
			// Even with every pattern a wildcard, a FieldReference refuses the "FieldSet" kind.
			Assert.False(new FieldReference(new ArrayList { "around" }, new Identifier("*"), new Identifier("*"), new Identifier("*"), new Identifier("count")).ToBeInjected("NS", "Counter", "count", "FieldSet", Interfaces.Time.AROUND));
		}

		/// <summary>
		/// The table is nested as kind, namespace, class, member, then time to advice list. members
		/// is handed out so the leaves can be inspected.
		/// </summary>
		private static Hashtable Table(out Hashtable members)
		{
			members = new Hashtable();
			foreach (string member in new string[] { "WriteControl", "ReadControl" })
				members[member] = new Hashtable { { "before", new ArrayList() }, { "after", new ArrayList() } };
			return new Hashtable { { "MethodExecution", new Hashtable { { "FTP.Server", new Hashtable { { "FTPConnectionHandler", members } } } } } };
		}

		private static ArrayList Leaf(Hashtable members, string member, string time)
		{
			return (ArrayList)((Hashtable)members[member])[time];
		}

		[Fact]
		public void InjectPutsAdvicesOnMatchingLeavesAndUnsetTakesThemOut()
		{
			Advice advice = DynamicAdvice("cipher");
			MethodExecution pointcut = new MethodExecution(new ArrayList { "before" }, "*", "FTP.Server", "FTP*", "Write*", "*");
			pointcut.AddAdvice(advice);
			// The same advice is added twice on purpose.
			pointcut.AddAdvice(advice);
			PointCutDefinitions definitions = new PointCutDefinitions();
			definitions.AddJoinPoint(pointcut);
			Hashtable members;
			Hashtable table = Table(out members);
			Dictionary<string, AdviceInyected> injected = new Dictionary<string, AdviceInyected>();

			// Two injections still leave a single copy on the leaf and a single key in injected.
			definitions.Inject(ref table, false, ref injected);
			definitions.Inject(ref table, false, ref injected);
			Assert.Equal(new object[] { advice }, Leaf(members, "WriteControl", "before").ToArray());
			Assert.Empty(Leaf(members, "WriteControl", "after"));
			Assert.Empty(Leaf(members, "ReadControl", "before"));
			Assert.Equal(new string[] { "cipher" }, new List<string>(injected.Keys).ToArray());

			// Passing true takes the advices out and clears injected.
			definitions.Inject(ref table, true, ref injected);
			Assert.Empty(Leaf(members, "WriteControl", "before"));
			Assert.Empty(injected);

			Dictionary<string, IExecute> executors = new Dictionary<string, IExecute> { { "cipher", new Executor() }, { "other", new Executor() } };
			definitions.InjectRemote(ref table, false, ref executors, ref injected);
			Assert.Single(Leaf(members, "WriteControl", "before"));
			Assert.True(injected.ContainsKey("cipher"));
			// Removal also drops the "cipher" executor but keeps "other", which no advice uses.
			definitions.InjectRemote(ref table, true, ref executors, ref injected);
			Assert.Empty(Leaf(members, "WriteControl", "before"));
			Assert.Empty(injected);
			Assert.Equal(new string[] { "other" }, new List<string>(executors.Keys).ToArray());
		}

		[Fact]
		public void AdviceListsFilterByKindOfInjection()
		{
			Advice dynamicAdvice = DynamicAdvice("dynamic");
			Advice staticAdvice = new Advice("static", "FTPAspect", "FTP.Aspect.Cipher", "Decrypt", 2, "test", TypeOfInjection.STATIC);
			Advice both = new Advice("both", "FTPAspect", "FTP.Aspect.Cipher", "Decrypt", 3, "test", TypeOfInjection.STATIC_DYNAMIC);
			MethodCall dynamicPoint = new MethodCall(new ArrayList { "before" }, "*", "NS", "C", "M", "*");
			dynamicPoint.AddAdvice(dynamicAdvice);
			dynamicPoint.AddAdvice(staticAdvice);
			MethodCall mixedPoint = new MethodCall(new ArrayList { "after" }, "*", "NS", "C", "M", "*");
			// Unlike AddAdvice, SetAdviceList keeps static advices, which makes this point
			// STATIC_DYNAMIC.
			mixedPoint.SetAdviceList(new ArrayList { staticAdvice, dynamicAdvice, both });
			PointCutDefinitions definitions = new PointCutDefinitions();
			definitions.AddJoinPoint(dynamicPoint);
			definitions.AddJoinPoint(mixedPoint);

			// AddAdvice keeps only dynamic advices.
			Assert.Equal(new object[] { dynamicAdvice }, dynamicPoint.GetAdviceList().ToArray());
			Assert.Equal(TypeOfInjection.STATIC_DYNAMIC, mixedPoint.GetTypeOfInjection());
			Assert.Equal(new object[] { dynamicAdvice }, definitions.GetAdviceList("NS", "C", "M", "MethodCall", Interfaces.Time.BEFORE, TypeOfInjection.DYNAMIC).ToArray());
			// A STATIC query returns both STATIC and STATIC_DYNAMIC advices, in list order.
			Assert.Equal(new object[] { staticAdvice, both }, definitions.GetAdviceList("NS", "C", "M", "MethodCall", Interfaces.Time.AFTER, TypeOfInjection.STATIC).ToArray());
			Assert.Equal(new object[] { staticAdvice, both }, definitions.GetAdviceListStatic().ToArray());
			// dynamicAdvice appears twice because it sits on two join points.
			Assert.Equal(new object[] { dynamicAdvice, dynamicAdvice, both }, definitions.GetAdviceListDinamic().ToArray());
		}

		[Fact]
		public void ComprobarStaticDynamicTellsEachKindOfInjection()
		{
			AspectDefinitions definitions = new AspectDefinitions();
			// The shared pointcuts cover A, B and a, b. The static advice's own pointcuts cover B,
			// C and b, c.
			definitions.getPointCutDefinitions().AddJoinPoint(new MethodExecution(new ArrayList { "before" }, new Identifier("*"), new Identifier("Tests"), new Identifier("Target"), Either("A", "B"), null));
			definitions.getPointCutDefinitions().AddJoinPoint(new FieldReference(new ArrayList { "before" }, new Identifier("*"), new Identifier("Tests"), new Identifier("Target"), Either("a", "b")));
			Advice staticAdvice = new Advice("static", "FTPAspect", "FTP.Aspect.Cipher", "Decrypt", 1, "test", TypeOfInjection.STATIC);
			PointCutDefinitions own = new PointCutDefinitions();
			own.AddJoinPoint(new MethodExecution(new ArrayList { "before" }, new Identifier("*"), new Identifier("Tests"), new Identifier("Target"), Either("B", "C"), null));
			own.AddJoinPoint(new FieldReference(new ArrayList { "before" }, new Identifier("*"), new Identifier("Tests"), new Identifier("Target"), Either("b", "c")));
			staticAdvice.setPointCutDefinitions(own);
			definitions.addAdviceDefintion(staticAdvice);
			Assembly assembly = typeof(Target).Assembly;

			// A is covered only dynamically, B both ways, C only statically, and D not at all.
			TypeOfInjection[] expected = { TypeOfInjection.DYNAMIC, TypeOfInjection.STATIC_DYNAMIC, TypeOfInjection.STATIC, TypeOfInjection.UNSETED };
			string[] names = { "A", "B", "C", "D" };
			for (int i = 0; i < names.Length; i++)
			{
				Assert.Equal(expected[i], definitions.comprobarStaticDynamic(typeof(Target).GetMethod(names[i]), assembly, Interfaces.Time.BEFORE, "ConstructorExecution", "MethodExecution"));
				Assert.Equal(expected[i], definitions.comprobarStaticDynamic(typeof(Target).GetField(names[i].ToLower()), assembly, Interfaces.Time.BEFORE, JPoint.FIELDREFERENCE));
			}
			// Field a has only FieldReference pointcuts, so a FIELDSET check finds nothing.
			Assert.Equal(TypeOfInjection.UNSETED, definitions.comprobarStaticDynamic(typeof(Target).GetField("a"), assembly, Interfaces.Time.BEFORE, JPoint.FIELDSET));
		}
	}
}
