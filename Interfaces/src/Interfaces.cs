using System;
using System.Reflection;

namespace Interfaces
{
    /// <summary>
    /// When an advice runs, relative to the join point.
    /// </summary>
    public enum Time { BEFORE, AFTER, AROUND }

    /// <summary>
    /// The join point kinds of the pointcut model.
    /// </summary>
    public enum JPoint { METHODCALL, METHODEXECUTION, CONSTRUCTORCALL, CONSTRUCTOREXECUTION, FIELDREFERENCE, FIELDSET }

    /// <summary>
    /// The kind of member a join point is on.
    /// </summary>
    public enum TypeOfMembers { METHOD, CONSTRUCTOR, FIELD }

    public enum TypeOfInjection { UNSETED, STATIC, DYNAMIC, STATIC_DYNAMIC, COMPILER, STATIC_COMPILER }

    /// <summary>
    /// One argument of the intercepted call.
    /// </summary>
    [Serializable]
    public class Param
    {
        public Type type;
        public object val;
    }

    /// <summary>
    /// Reflection proxy that the weaver hands to an advice.
    /// </summary>
    public interface IReflection
    {
        Assembly MyGetAssembly();
        Type MyGetType(string name);
        MethodBase getMethod(Type type, Type[] types, string name);
        object MyInvoke(MethodBase method, object obj, object[] args);
    }
}
