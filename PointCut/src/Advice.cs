using System;
using Interfaces;

namespace PointCut
{
    /// <summary>
    /// An advice definition: the behaviour of a type in an assembly, with its own pointcut
    /// definitions and its kind of injection.
    /// </summary>
    public class Advice : MarshalByRefObject
    {
        private string id;
        private string assembly;
        private string type;
        private string behaviour;
        private int priority;
        private string xmlFileName;
        private TypeOfInjection typeOfInjection;
        private PointCutDefinitions pcd;

        // Text of the referenced join points, appended by the XML loader.
        public string joinPoint = "";

        public Advice(string id, string assembly, string type, string behaviour, int priority, string xmlFileName, TypeOfInjection typeOfInjection)
        {
            this.id = id;
            this.assembly = assembly;
            this.type = type;
            this.behaviour = behaviour;
            this.priority = priority;
            this.xmlFileName = xmlFileName;
            this.typeOfInjection = typeOfInjection;
            this.pcd = new PointCutDefinitions();
        }

        public string GetId()
        {
            return id;
        }

        public TypeOfInjection GetTypeOfInjection()
        {
            return typeOfInjection;
        }

        public void setPointCutDefinitions(PointCutDefinitions pcd)
        {
            this.pcd = pcd;
        }

        /// <summary>
        /// The advice's own kind of injection when one of its own pointcuts matches, else UNSETED.
        /// </summary>
        public TypeOfInjection toBeInjected(string ns, string cl, string member, string jptype, Interfaces.Time time)
        {
            if (pcd.ToBeInjected(ns, cl, member, jptype, time))
                return typeOfInjection;
            return TypeOfInjection.UNSETED;
        }

        public override string ToString()
        {
            return id + " (" + assembly + ": " + type + "." + behaviour + ", priority " + priority + ")";
        }
    }
}
