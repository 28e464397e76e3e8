using System;
using System.Collections;
using System.Collections.Generic;
using Interfaces;
using Caller;

namespace PointCut{

	/// <summary>
	/// A MarshalByRefObject, so remoting clients reach this single list through a proxy instead of
	/// a copy.
	/// </summary>
	public class PointCutDefinitions:MarshalByRefObject {
		
		//List of join points
		ArrayList joinPointList;

		public PointCutDefinitions(){
			joinPointList = new ArrayList();
		}
		/*************				Methods			******************/
		// Search in joinPointList the join point indicated and return it
		public JoinPoint GetJoinPointId(string id){
			// The first join point whose id compares equal wins, and null is returned when none
			// does.
			foreach( JoinPoint jp in joinPointList )
				if( jp.GetId().CompareTo(id) == 0 )
					return jp;
			return null;
		}

		public void AddJoinPoint(JoinPoint jp){
			this.joinPointList.Add(jp);
		}

		/// <summary>
		/// Returns the live list, so callers that change it change these definitions.
		/// </summary>
		public ArrayList GetJoinPointList(){
			return this.joinPointList;
		}

		public void Inject(ref Hashtable joinPoints, bool unset, ref Dictionary<string,AdviceInyected> advicesInjected){
			foreach( JoinPoint jp in joinPointList )
				jp.Inject(ref joinPoints, unset, ref advicesInjected);
		}//Inject

		public void InjectRemote(ref Hashtable joinPoints, bool unset, ref Dictionary<string,IExecute>
					advicesExecute,ref Dictionary<string,AdviceInyected> advicesInjectedRemote){
			foreach( JoinPoint jp in joinPointList )
				jp.InjectRemote(ref joinPoints, unset, ref advicesExecute, ref advicesInjectedRemote);
		}//InjectRemote

		/// <summary>
		/// Stops at the first matching join point; true if any join point matches.
		/// </summary>
		public bool ToBeInjected(string ns, string cl, string member, string jptype, Interfaces.Time time){
			foreach( JoinPoint jp in joinPointList )
				if( jp.ToBeInjected(ns, cl, member, jptype, time) )
					return true;
			return false;
		}//ToBeInjected

		/// <summary>
		/// Advice marked STATIC_DYNAMIC is returned for every requested injection type.
		/// </summary>
		public ArrayList GetAdviceList(string ns, string cl, string member, string jptype, Interfaces.Time time,
														TypeOfInjection type){
			ArrayList adviceList = new ArrayList();
			// The same advice held by two matching join points is added twice.
			foreach( JoinPoint jp in this.joinPointList ){
				if( jp.ToBeInjected(ns, cl, member, jptype, time) ){
					foreach(Advice advice in jp.GetAdviceList ()){
						if(advice.GetTypeOfInjection() == type || advice.GetTypeOfInjection() == TypeOfInjection.STATIC_DYNAMIC)
							adviceList.Add(advice);
					}//internal for
				}
			}
			return adviceList;
		}//GetAdviceList
		/// <summary>
		/// Filters twice: the join point and each of its advice must be STATIC or STATIC_DYNAMIC.
		/// </summary>
		public ArrayList GetAdviceListStatic(){
			ArrayList res = new ArrayList();
			foreach( JoinPoint jp in joinPointList ){
				if(jp.GetTypeOfInjection() == TypeOfInjection.STATIC_DYNAMIC || jp.GetTypeOfInjection() == TypeOfInjection.STATIC)
				foreach(Advice advice in jp.GetAdviceList ()){
						if(advice.GetTypeOfInjection() == TypeOfInjection.STATIC_DYNAMIC || advice.GetTypeOfInjection() == TypeOfInjection.STATIC)
						res.Add(advice);
					}
			}
				return res;
		}

		/// <summary>
		/// Same two-level filter as the static list, but with DYNAMIC or STATIC_DYNAMIC.
		/// </summary>
		public ArrayList GetAdviceListDinamic(){
			ArrayList res = new ArrayList();
			foreach( JoinPoint jp in joinPointList ){
				if(jp.GetTypeOfInjection() == TypeOfInjection.STATIC_DYNAMIC || jp.GetTypeOfInjection() == TypeOfInjection.DYNAMIC)
				foreach(Advice advice in jp.GetAdviceList ()){
						if(advice.GetTypeOfInjection() == TypeOfInjection.STATIC_DYNAMIC || advice.GetTypeOfInjection() == TypeOfInjection.DYNAMIC)
						res.Add(advice);
					}
			}
				return res;
		}

		public override String ToString(){
			return("PointCutDefinitions");
		}
	}//PointCutDefinitions
}//PointCut
