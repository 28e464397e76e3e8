/*
 * Validates a pointcut-grammar XML file against a schema, loads it through a generated object
 * model, and converts it into a PointCut.AspectDefinitions. Pointcut definitions become join
 * points with ids, and advice definitions become Advice objects linked to the join points they
 * reference. The path-based process reads the file through a schema-aware XmlReader first; its
 * callback and Validate clear the shared Success flag on any problem, and the document is
 * converted only if the flag stays set. The string-based overload skips validation. Conversion
 * runs top-down: definitions, then each pointcut's time modifiers and join point kind, then type
 * and identifier patterns built recursively from Or/And/Not nodes.
 */
using PointCut;
namespace Xml2PointCut
{
using System;
using System.Xml;
using System.Xml.Schema;
using System.Collections;
using Altova.Xml;
using GramaticaPointcuts;
using GramaticaPointcuts.po;
using Interfaces;

	public class Processor
	{
		
		/// <summary>
		/// Shared by process, Validate and ValidationEventHandle. It is reset to true at the start
		/// of each path-based process call and cleared by any validation event or read exception.
		/// </summary>
		private bool Success = true;

		// XML reader
		XmlReader myXmlReader = null;
		XmlTextReader myXmlTextReader = null;
		/// <summary>
		/// Set by both process overloads and passed to every Advice that is created, so each advice
		/// records the file it came from.
		/// </summary>
		string xmlFileName;

		/// <summary>
		/// Reading to the end is what fires the validation callbacks; the loop body is empty on
		/// purpose. An exception, such as a malformed file's, marks the document invalid too.
		/// </summary>
		void Validate()
		{
			try
			{
				//Read XML data
				while (myXmlReader.Read())
				{
				}
				// By this point every validation callback for the document has fired, so Success
				// reflects the whole file.
				Console.WriteLine("Validation finished. Validation {0}", (Success ? "successful" : "failed"));
			}
			catch (XmlException e)
			{
				Success = false;
				Console.WriteLine("XmlException: " + e.ToString());
			}
			catch (Exception e)
			{
				Success = false;
				Console.WriteLine("Exception: " + e.ToString());
			}
		}

		
		/// <summary>
		/// Success is cleared before the severity is checked. Because process turns on
		/// ReportValidationWarnings, a warning alone, such as a namespace with no schema, also
		/// makes process return null.
		/// </summary>
		public void ValidationEventHandle(object sender, ValidationEventArgs args)
		{
			Success = false;
			Console.WriteLine("\tValidation error: " + args.Message);
			if(args.Severity == System.Xml.Schema.XmlSeverityType.Warning)
			{
				Console.WriteLine("No schema found to enforce validation.");
			}
			else if(args.Severity == System.Xml.Schema.XmlSeverityType.Error)
			{
				Console.WriteLine("validation error occurred when validating the instance document.");
			}
			// Prints the exception's position as source URI, then column (LinePosition), then line
			// number.
			if(args.Exception != null)
			{
				Console.WriteLine(args.Exception.SourceUri+
						","+args.Exception.LinePosition+
						","+args.Exception.LineNumber);
			}
		}





		/* Encargada de tratar con el fichero .xml.
		 * Devuelve un Pointcut. 
		 */
		public PointCut.AspectDefinitions process(string path)
		{	
			Console.WriteLine("Validation XML file " + "booksSchema.xml" + " with schema file " + "schema.xsd" + " ...");	
			// Reset so that a failure from an earlier call on the same instance does not make this
			// file look invalid.
			Success=true;
			// Start with XmlTextReader and then create XmlValidatingReader
			myXmlTextReader = new XmlTextReader(path);

			// Store the file name
			xmlFileName=path;

			// Create XmlReaderSettings object
			XmlReaderSettings settings = new XmlReaderSettings();

			// Add the schema, by specifying the namespace for the schema 
			//and the location of the schema file
			settings.Schemas.Add("urn:gramaticapointcuts-schema","GramaticaPointcuts.xsd");
		
			// Validate against the schema
			settings.ValidationType = ValidationType.Schema;
			// Warnings, such as the one for a namespace with no schema, are reported too
			settings.ValidationFlags |= XmlSchemaValidationFlags.ReportValidationWarnings;

			// Register callback function
			settings.ValidationEventHandler += new ValidationEventHandler(ValidationEventHandle);

			// Create XmlReader
			myXmlReader = XmlReader.Create(path, settings);

			// Validate the data     
			Validate();
			// The validating reader is closed before LoadFromFile reopens the same path to build
			// the object model.
			myXmlReader.Close();
			// Any callback or caught exception ends here with null, so callers of process must
			// handle a null result.
			if(Success==false) 
			{
				Console.WriteLine("The file is not valid");
				return null;
			}else{
				// Validation succeeded, use GramaticaPointcuts.po object model package to load XML document into memory
				GramaticaPointcuts.po.GramaticaPointcuts2 theDocument = GramaticaPointcuts.po.GramaticaPointcuts2.LoadFromFile(path);

				// Now, a DOM representation of the XML document is available, process it 
				
				// Aqui es donde realmente se tratará el fichero.
				return process_aspect_definitionsType(theDocument.aspect_definitions.First);

			}
		}

		/// <summary>
		/// Loads the model directly from the string, with no schema validation. Only the name is
		/// kept, so the advices built from it can record it.
		/// </summary>
		public PointCut.AspectDefinitions process(string xmlFileName, string xmlString, bool server){

			this.xmlFileName=xmlFileName;
			// Use GramaticaPointcuts.po object model package to load XML document into memory
			GramaticaPointcuts.po.GramaticaPointcuts2 theDocument = GramaticaPointcuts.po.GramaticaPointcuts2.LoadFromString(xmlString);
			
			// Now, a DOM representation of the XML document is available, process it 
			
			// Aqui es donde realmente se tratará el fichero.
			return process_aspect_definitionsType(theDocument.aspect_definitions.First);

		}


		/* ############################################################
		* 
		* 						AUXILIARY METHODS
		*
		* ############################################################
		*/

		private PointCut.AspectDefinitions process_aspect_definitionsType(aspect_definitionsType aspectDefinitions){

			// Top-level pointcut definitions are converted before the advices, so
			// pointcut_definitionRef ids inside advices can be looked up in them.
			IEnumerator pc_d = aspectDefinitions.pointcut_definition.GetEnumerator();

			PointCut.AspectDefinitions caspectDefinitions = new AspectDefinitions();
			caspectDefinitions.setPointCutDefinitions(getPointCutDefintions(pc_d));



			IEnumerator ad_d = aspectDefinitions.advice_definition.GetEnumerator();

			// Declared outside the loop, so an advice whose idTypeOfInjection matches neither
			// string keeps the previous advice's type. For example, "StaticInjection" followed by
			// an unknown value gives the second advice STATIC_COMPILER as well, while a first
			// advice with an unknown value gets DYNAMIC.
			Interfaces.TypeOfInjection typeOfInjection = Interfaces.TypeOfInjection.DYNAMIC;

			// For each advice in the list, create an advice object.
			while(ad_d.MoveNext()){

				advice_definitionType adt = (advice_definitionType) ad_d.Current;

				if(adt.idTypeOfInjection.Value.CompareTo("DynamicInjection") == 0){
					typeOfInjection = TypeOfInjection.DYNAMIC;
				}
				if(adt.idTypeOfInjection.Value.CompareTo("StaticInjection") == 0){
					typeOfInjection = TypeOfInjection.STATIC_COMPILER;
				}


				// Create an advice
				Advice ad = new Advice(adt.idAdvice.Value, adt.assembly.First.Value, adt.type2.First.Value, adt.behaviour.First.Value,
					                    adt.priority.First.Value, xmlFileName, typeOfInjection);
				
				// Get the list of pointcuts in the advice
				IEnumerator pcad_d = adt.pointcut_definition.GetEnumerator();
				
			    // Pointcuts written inside the advice go into the advice's own definitions, not
			    // the shared ones. They are not linked back with AddAdvice.
			    ad.setPointCutDefinitions(getPointCutDefintions(pcad_d));
				   
				IEnumerator pcr_d = adt.pointcut_definitionRef.GetEnumerator();

				// Create a list of all the references
				while(pcr_d.MoveNext()){
					pointcut_definitionRefType pcrt = (pointcut_definitionRefType) pcr_d.Current;
				    
					// Get the joinpoint associated with the id of the referenced pointcut
					// Do this only if the referenced joinpoint exists
					if(caspectDefinitions.getPointCutDefinitions().GetJoinPointId(pcrt.idRef.Value.ToString()) != null){ 
						ad.joinPoint = ad.joinPoint + caspectDefinitions.getPointCutDefinitions().GetJoinPointId(pcrt.idRef.Value.ToString());
						// This loop only ever assigns DYNAMIC or STATIC_COMPILER. As a result, an
						// advice marked "StaticInjection" is combined into ad.joinPoint but is not
						// added to the join point's own advice list.
						if(typeOfInjection == Interfaces.TypeOfInjection.COMPILER || typeOfInjection == Interfaces.TypeOfInjection.DYNAMIC){ 
							caspectDefinitions.getPointCutDefinitions().GetJoinPointId(pcrt.idRef.Value.ToString()).AddAdvice(ad);		
						}
					}
					
				}
				// Each advice is added whether or not any of its references resolved.
				caspectDefinitions.addAdviceDefintion(ad);
				 
				
			}
			
			return caspectDefinitions;
		}





		/// <summary>
		/// Used both for the top-level pointcut list and for each advice's inline pointcuts. The
		/// caller supplies an enumerator positioned before the first element.
		/// </summary>
		private PointCut.PointCutDefinitions getPointCutDefintions(IEnumerator pc_d){
			System.Collections.ArrayList timeArray;
			time_modifierType t;
			PointCut.PointCutDefinitions pointCutDefintions = new PointCutDefinitions();

			//foreach pointcut in advice
			while (pc_d.MoveNext()) {
				primitive_pointcut pc = (primitive_pointcut)pc_d.Current;
				string idjp="";
				XmlNode atrjp;
				// The join point id is the value of the element's first attribute, whatever that
				// attribute is named. An element with no attributes gets the empty id.
				if(pc.Node.Attributes.Count != 0){
					atrjp = pc.Node.Attributes.Item(0);
					idjp= atrjp.Value.ToString();
					
				}
				
				// Create time modifiers array
				timeArray = new ArrayList();
				// Process each time modifier
				for (int size = pc.time.Count, i = 0; i < size; i++) {
					t = pc.time.At(i);
					System.Console.WriteLine(t.Value.ToString());
					timeArray.Add(t.Value.ToString());
				}
					
				// Process joinpoint
				PointCut.JoinPoint jP = process_joinpoint_type(pc, timeArray);
				jP.SetId(idjp);
				pointCutDefintions.AddJoinPoint(jP);
					
			}
			return pointCutDefintions;
				
		}
		/// <summary>
		/// Join point kinds are checked in a fixed order: methodcall, methodexecution,
		/// constructorcall, constructorexecution, get, set. The first kind present wins and only
		/// its first element is used. If none is present, null is returned.
		/// </summary>
		private PointCut.JoinPoint process_joinpoint_type(primitive_pointcut pc, ArrayList timeArray)
		{
			if(pc.joinpoint_type.First.methodcall.Count != 0){
				return process_methodCall(pc.joinpoint_type.First.methodcall.First, timeArray);
			} else {
				if(pc.joinpoint_type.First.methodexecution.Count != 0){
					return process_methodExecution(pc.joinpoint_type.First.methodexecution.First, timeArray);
				} else {
					if(pc.joinpoint_type.First.constructorcall.Count != 0){
						return process_ConstructorCall(pc.joinpoint_type.First.constructorcall.First, timeArray);
					} else {
						if(pc.joinpoint_type.First.constructorexecution.Count != 0){
							return process_ConstructorExecution(pc.joinpoint_type.First.constructorexecution.First, timeArray);
						} else {
							if(pc.joinpoint_type.First.get.Count != 0){
								return process_FieldReference(pc.joinpoint_type.First.get.First, timeArray);
							} else {
								if(pc.joinpoint_type.First.set.Count != 0){
									return process_FieldSet(pc.joinpoint_type.First.set.First, timeArray);
								}
							}
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// The namespace is parsed as a type pattern, while the class and method name are parsed as
		/// identifier patterns. MethodExecution below is built from the same parts.
		/// </summary>
		private PointCut.MethodCall process_methodCall(method_signature_def msd, ArrayList timeArray) {
			method_signature ms = msd.method_signature2.First;
			return new MethodCall(timeArray,
				process_type_pattern(ms.return_type.First),
				process_type_pattern(ms.qualified_method_name.First.qualified_class.First.namespace2.First),
				process_identifier_pattern(ms.qualified_method_name.First.qualified_class.First.class2.First),
				process_identifier_pattern(ms.qualified_method_name.First.name.First),
				process_method_parameters(ms));
		}
		private PointCut.MethodExecution process_methodExecution(method_signature_def msd, ArrayList timeArray) {
			method_signature ms = msd.method_signature2.First;
			return new MethodExecution(timeArray,
				process_type_pattern(ms.return_type.First),
				process_type_pattern(ms.qualified_method_name.First.qualified_class.First.namespace2.First),
				process_identifier_pattern(ms.qualified_method_name.First.qualified_class.First.class2.First),
				process_identifier_pattern(ms.qualified_method_name.First.name.First),
				process_method_parameters(ms));
		}
		/// <summary>
		/// Constructors have no name or return type, so only the namespace, the class and the
		/// parameters are passed. ConstructorExecution below does the same.
		/// </summary>
		private PointCut.ConstructorCall process_ConstructorCall(constructor_signature_def csd, ArrayList timeArray) {
			constructor_signature cs = csd.constructor_signature2.First;
			return new ConstructorCall(timeArray,
			process_type_pattern(cs.qualified_class_name.First.namespace2.First),
			process_identifier_pattern(cs.qualified_class_name.First.class2.First),
			process_constructor_parameters(cs));
		}
		private PointCut.ConstructorExecution process_ConstructorExecution(constructor_signature_def csd, ArrayList timeArray) {
			constructor_signature cs = csd.constructor_signature2.First;
			return new ConstructorExecution(timeArray,
				process_type_pattern(cs.qualified_class_name.First.namespace2.First),
				process_identifier_pattern(cs.qualified_class_name.First.class2.First),
				process_constructor_parameters(cs));
		}
		/// <summary>
		/// A get join point becomes a FieldReference; FieldSet below handles set with the same four
		/// patterns.
		/// </summary>
		private PointCut.FieldReference process_FieldReference(field_signature fs, ArrayList timeArray) {
			return new FieldReference(timeArray,
			process_type_pattern(fs.field_type.First),
			process_type_pattern(fs.qualified_field_name.First.qualified_class.First.namespace2.First),
			process_identifier_pattern(fs.qualified_field_name.First.qualified_class.First.class2.First),
			process_identifier_pattern(fs.qualified_field_name.First.name.First));
		}
		private PointCut.FieldSet process_FieldSet(field_signature fs, ArrayList timeArray) {
			return new FieldSet(timeArray,
				process_type_pattern(fs.field_type.First),
				process_type_pattern(fs.qualified_field_name.First.qualified_class.First.namespace2.First),
				process_identifier_pattern(fs.qualified_field_name.First.qualified_class.First.class2.First),
				process_identifier_pattern(fs.qualified_field_name.First.name.First));
		}
		



		private System.Collections.ArrayList process_method_parameters(method_signature ms) {
			return null;
		}
		private System.Collections.ArrayList process_constructor_parameters(constructor_signature cs) {
			return null;
		}

		/// <summary>
		/// Recurses through the pattern tree. A leaf name becomes an Identifier; or/and combine
		/// their first two children and not wraps its first child. For example, or(A, and(B, not
		/// C)) becomes Or(Identifier A, And(Identifier B, Not(Identifier C))). A node with none of
		/// these returns null.
		/// </summary>
		private PointCut.Pattern process_type_pattern(type_pattern tp) {
			if(tp.type_name2.Count != 0){
				return new Identifier(tp.type_name2.First.Value.ToString());
			} else {
				if(tp.or.Count != 0){
					return process_orType2(tp.or.First);
				} else {
					if(tp.and.Count != 0){
						return process_andType2(tp.and.First);
					} else {
						if(tp.not.Count != 0){
							return process_notType2(tp.not.First);
						}
					}
				}
			}
			return null;
		}
		/// <summary>
		/// Only the children at positions 0 and 1 are read, so any further children are ignored.
		/// The OR and end OR trace lines bracket the output of the nested patterns.
		/// </summary>
		private PointCut.Pattern process_orType2 (orType2 ort) {
			System.Console.WriteLine("OR");
			Pattern p1 = process_type_pattern(ort.type_pattern2.At(0));
			Pattern p2 = process_type_pattern(ort.type_pattern2.At(1));
			System.Console.WriteLine("end OR");
			return new Or(p1, p2);
		}
		private PointCut.Pattern process_andType2 (andType2 andt) {
			System.Console.WriteLine("AND");
			Pattern p1 = process_type_pattern(andt.type_pattern2.At(0));
			Pattern p2 = process_type_pattern(andt.type_pattern2.At(1));
			System.Console.WriteLine("end AND");
			return new And(p1, p2);
		}
		/// <summary>
		/// Only the first child is read. If that child has no recognised content, it becomes null
		/// inside the Not.
		/// </summary>
		private PointCut.Pattern process_notType2(notType2 nott) {
			System.Console.WriteLine("NOT");
			Pattern p1 = process_type_pattern(nott.type_pattern2.At(0));
			System.Console.WriteLine("end NOT");
			return new Not(p1);
		}

		/// <summary>
		/// Mirrors process_type_pattern for identifier patterns, which the generated model
		/// represents with separate classes (orType rather than orType2). Leaf names are also
		/// echoed to the console.
		/// </summary>
		private PointCut.Pattern process_identifier_pattern(identifier_pattern ip) {
			if(ip.identifier_name2.Count != 0){
				System.Console.WriteLine(ip.identifier_name2.First.Value);
				return new Identifier(ip.identifier_name2.First.Value.ToString());
			} else {
				if(ip.or.Count != 0){
					return process_orType(ip.or.First);
				} else {
					if(ip.and.Count != 0){
						return process_andType(ip.and.First);
					} else {
						if(ip.not.Count != 0){
							return process_notType(ip.not.First);
						}
					}
				}
			}
			return null;
		}
		private PointCut.Pattern process_orType (orType ort) {
			System.Console.WriteLine("OR");
			Pattern p1 = process_identifier_pattern(ort.identifier_pattern2.At(0));
			Pattern p2 = process_identifier_pattern(ort.identifier_pattern2.At(1));
			System.Console.WriteLine("end OR");
			return new Or(p1, p2);
		}
		private PointCut.Pattern process_andType (andType andt) {
			System.Console.WriteLine("AND");
			Pattern p1 = process_identifier_pattern(andt.identifier_pattern2.At(0));
			Pattern p2 = process_identifier_pattern(andt.identifier_pattern2.At(1));
			System.Console.WriteLine("end AND");
			return new And(p1, p2);
		}
		private PointCut.Pattern process_notType(notType nott) {
			System.Console.WriteLine("NOT");
			Pattern p1 = process_identifier_pattern(nott.identifier_pattern2.At(0));
			System.Console.WriteLine("end NOT");
			return new Not(p1);
		}

		/// <summary>
		/// Both the file name here and the schema file name in process are relative, so they are
		/// resolved against the current working directory. The returned definitions are discarded.
		/// </summary>
		protected static void Example()
		{
			Processor p = new Processor();
			p.process("prueba_todo.xml");
		}
		
		/// <summary>
		/// An invalid file still returns 0, because process reports it by printing messages and
		/// returning null. Only an exception that escapes Example, such as one from loading the
		/// schema or the model, gives 1.
		/// </summary>
		[STAThread]
		public static int Main(string[] args)
		{
			try {
				System.Console.WriteLine("GramaticaPointcuts Test Application");
				Example();	
				System.Console.WriteLine("OK");
				return 0;
			}
			catch (Exception e) {
				System.Console.WriteLine(e);
				return 1;
			}
		}
	}
}
