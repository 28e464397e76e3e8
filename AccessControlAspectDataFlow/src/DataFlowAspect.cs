/*
 * Attaches sensitivity levels to Data moving through serialization, acting only after the
 * intercepted method has run. On SerializeData it wraps the second argument in a DataWrapper
 * carrying the caller's level, or a level remembered from an earlier deserialization. On
 * DeserializeData it reads the result's level by reflection and hands back the data only if that
 * level is at least the caller's. The static receivedData links the two.
 */
using System;
using AccessControl;

namespace AccessControl.Aspect.DataFlow
{
	using Node;
	using Interfaces;
	using System.Reflection;

	public class DataFlowAspect
	{

		/// <summary>
		/// Shared by all calls; set only when a DeserializeData result passes the level check, read
		/// by SerializeData.
		/// </summary>
		private static DataWrapper receivedData; 

		public static object SensitivityLevel(string ns, string cl, string member,
		                                      TypeOfMembers type, JPoint jp,  Time time, Type ResultType,
		                                      object ResultVal, Param[] Params,
		                                      object OBJECT_THIS, IReflection ir)
		{

			if (time == Time.AFTER) { // CUANDO EL METODO CLASE SE HA EJECUTADO

				var assembly = ir.MyGetAssembly();

				Type t;

				if (OBJECT_THIS != null)
				{
					string className = OBJECT_THIS.GetType().FullName;

					t = ir.MyGetType (className);

				} else {

					// When ns equals this literal, the type is looked up by class name alone.
					if (ns.CompareTo("namespace vacio") == 0)
						t = ir.MyGetType(cl);
					
					else
						t = ir.MyGetType(ns + '.' + cl);

				}

				Type[]   types;
				object[] params_;

				if (Params == null) {
					
					types   = new Type[0];
					params_ = null;
					
				} else {
					
					types   = new Type [Params.Length];
					params_ = new object [Params.Length];
					
					for (int i = 0; i < Params.Length; i++) {
						
						types[i]   = Params[i].type;
						params_[i] = Params[i].val;
					}
				}

				var method = ir.getMethod(t, types, member);

				// A static member has no application object, so it takes the level an unset one has.
				int sensitivityLevel = (OBJECT_THIS == null) ? 0 : ((MainApplication)OBJECT_THIS).SecurityLevel;

				if (member.Equals("SerializeData")) {

					// SerializeData's second argument is taken as a Data.
					Data dataArgument = (Data) params_[1];
				
					// Reuses the remembered level only for data whose information matches what was
					// last accepted.
					if (receivedData != null && receivedData.Information.Equals(dataArgument.Information)) 
						sensitivityLevel = receivedData.SensitivityLevel;

					params_[1] = new DataWrapper (dataArgument, sensitivityLevel);
						
					return ir.MyInvoke(method, OBJECT_THIS, params_);

				} else if (member.Equals("DeserializeData")) {

					ResultVal = ir.MyInvoke(method, OBJECT_THIS, params_);

					PropertyInfo prop = ResultVal.GetType().GetProperty("SensitivityLevel");
				
					int receivedSensitivityLevelData = (int)prop.GetValue(ResultVal, null);

					// Example: data received at level 3 by an application at level 2 passes and is
					// remembered; at level 1 an empty Data is returned instead.
					if (receivedSensitivityLevelData >= sensitivityLevel) {
						Data data = new Data (((Data)ResultVal).Information);
						receivedData = new DataWrapper(data,receivedSensitivityLevelData);
						return data;
					} else {
						return new Data("");
					}

				}
			
			}

			// Calls before execution, and other members, get 1.
			return 1;
		}


	}


	[Serializable]
	public class DataWrapper : Data
	{

		private int sensitivityLevel;

		public DataWrapper (string information,int sensitivityLevel) : base (information)
		{
			this.SensitivityLevel = sensitivityLevel;
		}

		public DataWrapper (Data data,int sensitivityLevel) : base (data.Information)
		{
			this.SensitivityLevel = sensitivityLevel;
		}

		public int SensitivityLevel {
			get {
				return sensitivityLevel;
			}
			set {
				sensitivityLevel = value;
			}
		}


	}

}
