/*
 * Base for join points. It holds the time flags parsed from strings, an id, the advices bound to
 * the join point and the injection kind derived from them. AddAdvice collects dynamic-capable
 * advices one at a time, while SetAdviceList replaces the list wholesale and recomputes
 * typeOfInjection. GetAdviceListDynamic is what subclasses hand to SetUnSet.
 */
using System;
using System.Collections;
using Interfaces;
using Caller;
namespace PointCut
{
    public abstract class JoinPoint:PointCut
    {
        protected Time time;
        protected string id;
        /// <summary>
        /// DYNAMIC until SetAdviceList recomputes it; AddAdvice leaves it unchanged.
        /// </summary>
        TypeOfInjection typeOfInjection;

        /*
          This lists used to distinguish wich advices must be injected, as a particular join pointrelates with
          several advices.
        */
        ArrayList adviceList;
        
        protected abstract string getJoinPointType();

        public JoinPoint(ArrayList timeArray)
        {
            time = new Time(timeArray);
            id = "";
            adviceList = new ArrayList();
            typeOfInjection = TypeOfInjection.DYNAMIC;
        }

        public void SetId(string id)
        {
            this.id = id;
        }

        public string GetId() 
        {
            return id;
        }

        public TypeOfInjection GetTypeOfInjection()
        {
            return typeOfInjection;
        }

        public ArrayList GetAdviceList()
        {
            return adviceList;
        }

        /// <summary>
        /// Advices declared STATIC are ignored. An advice already present, as found by IndexOf
        /// through Equals, is not added twice.
        /// </summary>
        public void AddAdvice(Advice adv) 
        {
            if (adv.GetTypeOfInjection() == TypeOfInjection.DYNAMIC || adv.GetTypeOfInjection() == TypeOfInjection.STATIC_DYNAMIC) 
            {
                if (adviceList.IndexOf(adv) != -1)
                {
                    return;
                }
                else
                {
                    adviceList.Add(adv);
                }
            }            
        }

        /// <summary>
        /// Needed because SetAdviceList may install STATIC advices. Returns a new filtered list
        /// that keeps the original order.
        /// </summary>
        public ArrayList GetAdviceListDynamic() 
        {
            ArrayList adviceListDynamic = new ArrayList();
            foreach (Advice a in adviceList)
            {
                if (a.GetTypeOfInjection() == TypeOfInjection.DYNAMIC || a.GetTypeOfInjection() == TypeOfInjection.STATIC_DYNAMIC)
                {
                    adviceListDynamic.Add(a);
                }
            }
            return adviceListDynamic;
        }

        /// <summary>
        /// The list is kept by reference, not copied. A null list resets the kind to DYNAMIC, and
        /// an empty one leaves it UNSETED. Otherwise the advice kinds are folded together: STATIC
        /// plus DYNAMIC in any order gives STATIC_DYNAMIC. For example, [STATIC, DYNAMIC] goes
        /// UNSETED → STATIC → STATIC_DYNAMIC, and once STATIC_DYNAMIC is reached the remaining
        /// advices are skipped.
        /// </summary>
        public void SetAdviceList(ArrayList adviceList)
        {
            this.adviceList = adviceList;

            if (this.adviceList == null)
            {
                this.typeOfInjection = TypeOfInjection.DYNAMIC;
                return;
            }
            
            this.typeOfInjection = TypeOfInjection.UNSETED;

            foreach (Advice a in this.adviceList) 
            {
                if (this.typeOfInjection != TypeOfInjection.STATIC_DYNAMIC)
                {
                    if (a.GetTypeOfInjection() == TypeOfInjection.STATIC_DYNAMIC)
                    {
                        this.typeOfInjection = TypeOfInjection.STATIC_DYNAMIC;
                    }

                    if (a.GetTypeOfInjection() == TypeOfInjection.DYNAMIC)
                    {
                        if (this.typeOfInjection == TypeOfInjection.STATIC)
                        {
                            this.typeOfInjection = TypeOfInjection.STATIC_DYNAMIC;
                        }
                        if (this.typeOfInjection == TypeOfInjection.UNSETED)
                        {
                            this.typeOfInjection = TypeOfInjection.DYNAMIC;
                        }
                    }

                    if (a.GetTypeOfInjection() == TypeOfInjection.STATIC)
                    {
                        if (this.typeOfInjection == TypeOfInjection.DYNAMIC)
                        {
                            this.typeOfInjection = TypeOfInjection.STATIC_DYNAMIC;
                        }
                        if (this.typeOfInjection == TypeOfInjection.UNSETED)
                        {
                            this.typeOfInjection = TypeOfInjection.STATIC;
                        }
                    }
                }
            }
        }
    }
}
