/*
 * Holds an aspect's pointcut definitions and its list of advices, and answers which advices apply
 * to a join point and how a member must be woven. A join point is described by namespace, class,
 * member, a join point type string and an Interfaces.Time moment. The comprobarStaticDynamic
 * overloads combine two answers into one TypeOfInjection: a match in the pointcut definitions
 * means dynamic injection, and a match by a static-capable advice means static injection. As a
 * MarshalByRefObject, an instance is reached by reference from other application domains.
 */
using System;
using System.Reflection;
using Interfaces;
using System.Collections;
using System.Reflection.Emit;

namespace PointCut
{
    public class AspectDefinitions: MarshalByRefObject
    {
        /// <summary>
        /// Pointcut definitions consulted by comprobarStaticDynamic; setPointCutDefinitions
        /// replaces the object, so later calls see the new one.
        /// </summary>
        private PointCutDefinitions pcd;
        
        /// <summary>
        /// Advices in insertion order; addAdviceDefintion does no duplicate check, so the same
        /// advice can appear more than once.
        /// </summary>
        private ArrayList adv_list;

        public AspectDefinitions()
        {
            pcd = new PointCutDefinitions();
            adv_list = new ArrayList();
        }

        public PointCutDefinitions getPointCutDefinitions() 
        {
            return pcd;
        }

        public void setPointCutDefinitions(PointCutDefinitions pcd)
        {
            this.pcd = pcd;
        }

        public void addAdviceDefintion(Advice adv)
        {
            this.adv_list.Add(adv);
        }

        /// <summary>
        /// Filters on each advice's declared type only: an advice is returned when its type equals
        /// the argument or is STATIC_DYNAMIC, so asking for STATIC also yields STATIC_DYNAMIC
        /// advices. Returns a new list, empty if none match.
        /// </summary>
        public ArrayList GetAdviceDefinitions(TypeOfInjection typeOfInjection) 
        {
            ArrayList matches = new ArrayList();
            foreach (Advice o in adv_list)
            {
                if (o.GetTypeOfInjection() == typeOfInjection || o.GetTypeOfInjection() == TypeOfInjection.STATIC_DYNAMIC) {
                    matches.Add(o);
                }               
            }
            return matches;
        }

        /// <summary>
        /// Unlike the one-argument overload, asks each advice whether it applies to this exact join
        /// point and filters on that answer; an answer of STATIC_DYNAMIC matches any requested
        /// type.
        /// </summary>
        public ArrayList GetAdviceDefinitions(TypeOfInjection typeOfInjection, string ns, string cl, string member, string jptype, Interfaces.Time time)
        {
            ArrayList matches = new ArrayList();
            TypeOfInjection toi;

            foreach (Advice o in adv_list)
            {
                toi = o.toBeInjected(ns,cl,member,jptype,time);

                if (toi == typeOfInjection || toi == TypeOfInjection.STATIC_DYNAMIC)
                {
                    matches.Add(o);
                }
            }

            return matches;
        }

        /// <summary>
        /// Decides how a method or constructor is woven: DYNAMIC if only the pointcut definitions
        /// match, STATIC if only a static-capable advice matches, STATIC_DYNAMIC if both match,
        /// UNSETED if neither does. For example, a pointcut match followed by an advice answering
        /// STATIC gives STATIC_DYNAMIC.
        /// </summary>
        public TypeOfInjection comprobarStaticDynamic(MethodBase methodBase, Assembly este_assembly, Interfaces.Time time, string typeConstructor, string typeMethod) 
        {
            TypeOfInjection typeOfInjection = TypeOfInjection.UNSETED;

            // A null namespace is passed as a fixed literal string. The names ".ctor" and ".cctor"
            // select typeConstructor as the join point type, and any other name selects
            // typeMethod.
            if (this.getPointCutDefinitions().ToBeInjected(methodBase.DeclaringType.Namespace != null ? methodBase.DeclaringType.Namespace.ToString() : "namespace vacio", methodBase.DeclaringType.Name, methodBase.Name, (methodBase.Name.Equals(".ctor") || methodBase.Name.Equals(".cctor")) ? typeConstructor : typeMethod, time))
            {
                typeOfInjection = TypeOfInjection.DYNAMIC;
            }
           
            //recorremos las definiciones de los advices
            ArrayList advices = this.GetAdviceDefinitions(TypeOfInjection.STATIC);

            // Here typeOfInjection is only UNSETED or DYNAMIC, so the first advice answering
            // STATIC or STATIC_DYNAMIC ends the method; an answer of DYNAMIC or any other value
            // lets the loop go on.
            foreach (Advice advice in advices)
            {
                TypeOfInjection toi = advice.toBeInjected(methodBase.DeclaringType.Namespace != null ? methodBase.DeclaringType.Namespace.ToString() : "namespace vacio", methodBase.DeclaringType.Name, methodBase.Name, (methodBase.Name.Equals(".ctor") || methodBase.Name.Equals(".cctor")) ? typeConstructor : typeMethod, time);
                
                switch (toi)
                {
                    case TypeOfInjection.STATIC:
                        if (typeOfInjection == TypeOfInjection.DYNAMIC)
                        {
                            return TypeOfInjection.STATIC_DYNAMIC;                            
                        }

                        if (typeOfInjection == TypeOfInjection.UNSETED)
                        {
                            return TypeOfInjection.STATIC;
                        }

                        break;

                    case TypeOfInjection.DYNAMIC:
                        break;

                    case TypeOfInjection.STATIC_DYNAMIC:
                        if (typeOfInjection == TypeOfInjection.DYNAMIC)
                        {
                            return TypeOfInjection.STATIC_DYNAMIC;
                        }

                        if (typeOfInjection == TypeOfInjection.UNSETED)
                        {
                            return TypeOfInjection.STATIC;
                        }

                        break;
                }
            }

            return typeOfInjection;
        }

        /// <summary>
        /// Same decision for a field access. A joinPoint of FIELDREFERENCE is checked as
        /// "FieldReference", and any other value as "FieldSet".
        /// </summary>
        public TypeOfInjection comprobarStaticDynamic(FieldInfo fieldInfo, Assembly este_assembly, Interfaces.Time time, JPoint joinPoint)
        {
            TypeOfInjection typeOfInjection = TypeOfInjection.UNSETED;

            if (this.getPointCutDefinitions().ToBeInjected(fieldInfo.DeclaringType.Namespace != null ? fieldInfo.DeclaringType.Namespace.ToString() : "namespace vacio", fieldInfo.DeclaringType.Name, fieldInfo.Name, joinPoint == JPoint.FIELDREFERENCE ? "FieldReference" : "FieldSet", time))
            {
                typeOfInjection = TypeOfInjection.DYNAMIC;
            }

            //recorremos las definiciones de los advices
            ArrayList advices = this.GetAdviceDefinitions(TypeOfInjection.STATIC);

            foreach (Advice advice in advices)
            {
                TypeOfInjection toi = advice.toBeInjected(fieldInfo.DeclaringType.Namespace != null ? fieldInfo.DeclaringType.Namespace.ToString() : "namespace vacio", fieldInfo.DeclaringType.Name, fieldInfo.Name, joinPoint == JPoint.FIELDREFERENCE ? "FieldReference" : "FieldSet", time);

                switch (toi)
                {
                    case TypeOfInjection.STATIC:
                        if (typeOfInjection == TypeOfInjection.DYNAMIC)
                        {
                            return TypeOfInjection.STATIC_DYNAMIC;
                        }
                        if (typeOfInjection == TypeOfInjection.UNSETED)
                        {
                            return TypeOfInjection.STATIC;
                        }
                        break;

                    case TypeOfInjection.DYNAMIC:
                        break;

                    case TypeOfInjection.STATIC_DYNAMIC:
                        if (typeOfInjection == TypeOfInjection.DYNAMIC)
                        {
                            return TypeOfInjection.STATIC_DYNAMIC;
                        }
                        if (typeOfInjection == TypeOfInjection.UNSETED)
                        {
                            return TypeOfInjection.STATIC;
                        }
                        break;
                }
            }

            return typeOfInjection;
        }
    }
}
