using System.Xml;
using Altova.Xml;

// Binding of the pointcut grammar (GramaticaPointcuts.xsd): one class per element type, with the
// members that the Processor reads. A member's name ends in 2 where the element's name is a
// keyword or a type's name.
namespace GramaticaPointcuts.po
{
	public class GramaticaPointcuts2 : NodeWrapper
	{
		public static GramaticaPointcuts2 LoadFromFile(string fileName)
		{
			XmlDocument doc = new XmlDocument();
			// With no resolver, no external DTD or entity is fetched while loading.
			doc.XmlResolver = null;
			doc.Load(fileName);
			return Create<GramaticaPointcuts2>(doc);
		}

		public static GramaticaPointcuts2 LoadFromString(string xml)
		{
			XmlDocument doc = new XmlDocument();
			// Same loading rules as LoadFromFile, applied to text in memory.
			doc.XmlResolver = null;
			doc.LoadXml(xml);
			return Create<GramaticaPointcuts2>(doc);
		}

		public ElementList<aspect_definitionsType> aspect_definitions { get { return Elements<aspect_definitionsType>("aspect_definitions"); } }
	}

	public class aspect_definitionsType : NodeWrapper
	{
		/// <summary>
		/// Top-level pointcut definitions are read as primitive_pointcut, the same type an advice
		/// uses for its inline ones.
		/// </summary>
		public ElementList<primitive_pointcut> pointcut_definition { get { return Elements<primitive_pointcut>("pointcut_definition"); } }
		public ElementList<advice_definitionType> advice_definition { get { return Elements<advice_definitionType>("advice_definition"); } }
	}

	public class advice_definitionType : NodeWrapper
	{
		/// <summary>
		/// Both ids are attributes, not child elements.
		/// </summary>
		public NodeWrapper idAdvice { get { return Attribute("idAdvice"); } }
		public NodeWrapper idTypeOfInjection { get { return Attribute("idTypeOfInjection"); } }
		public ElementList<NodeWrapper> assembly { get { return Elements<NodeWrapper>("assembly"); } }
		public ElementList<NodeWrapper> type2 { get { return Elements<NodeWrapper>("type"); } }
		public ElementList<NodeWrapper> behaviour { get { return Elements<NodeWrapper>("behaviour"); } }
		/// <summary>
		/// Priority is read as an IntNode.
		/// </summary>
		public ElementList<IntNode> priority { get { return Elements<IntNode>("priority"); } }
		/// <summary>
		/// An advice may carry its pointcuts inline here or name them through
		/// pointcut_definitionRef.
		/// </summary>
		public ElementList<primitive_pointcut> pointcut_definition { get { return Elements<primitive_pointcut>("pointcut_definition"); } }
		public ElementList<pointcut_definitionRefType> pointcut_definitionRef { get { return Elements<pointcut_definitionRefType>("pointcut_definitionRef"); } }
	}

	public class pointcut_definitionRefType : NodeWrapper
	{
		/// <summary>
		/// idRef names a pointcut definition by its id.
		/// </summary>
		public NodeWrapper idRef { get { return Attribute("idRef"); } }
	}

	public class primitive_pointcut : NodeWrapper
	{
		public ElementList<time_modifierType> time { get { return Elements<time_modifierType>("time"); } }
		public ElementList<joinpoint_typeType> joinpoint_type { get { return Elements<joinpoint_typeType>("joinpoint_type"); } }
	}

	public class time_modifierType : NodeWrapper
	{
	}

	public class joinpoint_typeType : NodeWrapper
	{
		public ElementList<method_signature_def> methodcall { get { return Elements<method_signature_def>("methodcall"); } }
		public ElementList<method_signature_def> methodexecution { get { return Elements<method_signature_def>("methodexecution"); } }
		public ElementList<constructor_signature_def> constructorcall { get { return Elements<constructor_signature_def>("constructorcall"); } }
		public ElementList<constructor_signature_def> constructorexecution { get { return Elements<constructor_signature_def>("constructorexecution"); } }
		/// <summary>
		/// get and set are contextual keywords and can name properties, so these two keep the
		/// element names.
		/// </summary>
		public ElementList<field_signature> get { get { return Elements<field_signature>("get"); } }
		public ElementList<field_signature> set { get { return Elements<field_signature>("set"); } }
	}

	public class method_signature_def : NodeWrapper
	{
		public ElementList<method_signature> method_signature2 { get { return Elements<method_signature>("method_signature"); } }
	}

	public class method_signature : NodeWrapper
	{
		public ElementList<type_pattern> return_type { get { return Elements<type_pattern>("return_type"); } }
		public ElementList<qualified_nameType> qualified_method_name { get { return Elements<qualified_nameType>("qualified_method_name"); } }
	}

	public class constructor_signature_def : NodeWrapper
	{
		public ElementList<constructor_signature> constructor_signature2 { get { return Elements<constructor_signature>("constructor_signature"); } }
	}

	public class constructor_signature : NodeWrapper
	{
		public ElementList<qualified_classType> qualified_class_name { get { return Elements<qualified_classType>("qualified_class_name"); } }
	}

	public class field_signature : NodeWrapper
	{
		public ElementList<type_pattern> field_type { get { return Elements<type_pattern>("field_type"); } }
		public ElementList<qualified_nameType> qualified_field_name { get { return Elements<qualified_nameType>("qualified_field_name"); } }
	}

	/// <summary>
	/// A qualified method or field name: its class and its own name.
	/// </summary>
	public class qualified_nameType : NodeWrapper
	{
		public ElementList<qualified_classType> qualified_class { get { return Elements<qualified_classType>("qualified_class"); } }
		public ElementList<identifier_pattern> name { get { return Elements<identifier_pattern>("name"); } }
	}

	public class qualified_classType : NodeWrapper
	{
		/// <summary>
		/// The namespace is a type_pattern, but the class is an identifier_pattern, so each uses a
		/// different set of or/and/not classes.
		/// </summary>
		public ElementList<type_pattern> namespace2 { get { return Elements<type_pattern>("namespace"); } }
		public ElementList<identifier_pattern> class2 { get { return Elements<identifier_pattern>("class"); } }
	}

	/// <summary>
	/// A recursive pattern: or, and and not each hold nested type_pattern elements, so a pattern is
	/// a tree whose leaves are type_name elements.
	/// </summary>
	public class type_pattern : NodeWrapper
	{
		public ElementList<NodeWrapper> type_name2 { get { return Elements<NodeWrapper>("type_name"); } }
		public ElementList<orType2> or { get { return Elements<orType2>("or"); } }
		public ElementList<andType2> and { get { return Elements<andType2>("and"); } }
		public ElementList<notType2> not { get { return Elements<notType2>("not"); } }
	}

	public class orType2 : NodeWrapper
	{
		public ElementList<type_pattern> type_pattern2 { get { return Elements<type_pattern>("type_pattern"); } }
	}

	/// <summary>
	/// and and not read the same child elements as or; only the class tells the three apart.
	/// </summary>
	public class andType2 : orType2
	{
	}

	public class notType2 : orType2
	{
	}

	/// <summary>
	/// Same shape as type_pattern, but over identifier names. Its or/and/not classes hold
	/// identifier_pattern children, not type_pattern.
	/// </summary>
	public class identifier_pattern : NodeWrapper
	{
		public ElementList<NodeWrapper> identifier_name2 { get { return Elements<NodeWrapper>("identifier_name"); } }
		public ElementList<orType> or { get { return Elements<orType>("or"); } }
		public ElementList<andType> and { get { return Elements<andType>("and"); } }
		public ElementList<notType> not { get { return Elements<notType>("not"); } }
	}

	public class orType : NodeWrapper
	{
		public ElementList<identifier_pattern> identifier_pattern2 { get { return Elements<identifier_pattern>("identifier_pattern"); } }
	}

	public class andType : orType
	{
	}

	public class notType : orType
	{
	}
}
