using System.IO;
using System.Reflection;
using System;
namespace Utilidades
{
	public class Escritor
	{
		public enum donde_escribo {solo_consola, solo_fichero, consola_fichero};
		
		private System.IO.StreamWriter sw;
		private donde_escribo escribe_en;
		/// <summary>
		/// Each row pairs an IL type keyword (column 0) with the System type name it maps to
		/// (column 1). BoxUnBox searches column 1 and picks which column to write by its sentido
		/// argument.
		/// </summary>
		private string [,] array_box= {
				{"bool","Boolean"},
				{"char","Char"},
				{"object","Object"},
				{"string","String"},
				{"float32","Single"},
				{"float64","Double"},
				{"int8","SByte"},
				{"int16","Int16"},
                {"int32","Int32"},
                {"int64","Int64"},
                {"native int","IntPtr"},
				{"native unsigned int","UIntPtr"},
                {"typedref","TypedReference"},
                {"unsigned int8","Byte"},
				{"unsigned int16","UInt16"},
				{"unsigned int32","UInt32"},
				{"unsigned int64","UInt64"}
		};
		
		/// <summary>
		/// No StreamWriter is created here, so this instance must stay console-only. Any file mode
		/// would hit a null sw.
		/// </summary>
		public Escritor(){
			this.escribe_en=donde_escribo.solo_consola;
		}// consutructor por defecto,solo escribe por consola
		/// <summary>
		/// The file is always overwritten and written as UTF-16. With solo_consola the writer is
		/// still opened on the file but never written to.
		/// </summary>
		public Escritor(donde_escribo opcion,string nombre_fichero){
			this.escribe_en=opcion;
			sw = new StreamWriter(nombre_fichero,false,System.Text.Encoding.Unicode);
		}
		public void Write(string cadena){
			if(this.escribe_en==donde_escribo.solo_consola | this.escribe_en==donde_escribo.consola_fichero){
				System.Console.Write(cadena);
			}
			if(this.escribe_en==donde_escribo.solo_fichero | this.escribe_en==donde_escribo.consola_fichero){
				this.sw.Write(cadena);
				// Flushing after every write keeps the file in step with the console, at the cost
				// of one flush per call.
				this.sw.Flush();
			}
		}
        public void Write(byte[] cadena)
        {
            if (this.escribe_en == donde_escribo.solo_consola | this.escribe_en == donde_escribo.consola_fichero)
            {
                // Each byte as two hex digits and a space, as in an IL bytearray.
                foreach (byte b in cadena) System.Console.Write("{0:X2} ", b);
            }
            if (this.escribe_en == donde_escribo.solo_fichero | this.escribe_en == donde_escribo.consola_fichero)
            {
                foreach (byte b in cadena) this.sw.Write("{0:X2} ", b);
                this.sw.Flush();
            }
        }

        public void Write(char c)
        {
            if (this.escribe_en == donde_escribo.solo_consola | this.escribe_en == donde_escribo.consola_fichero)
            {
                System.Console.Write(c);
            }
            if (this.escribe_en == donde_escribo.solo_fichero | this.escribe_en == donde_escribo.consola_fichero)
            {
                this.sw.Write(c);
                this.sw.Flush();
            }
        }
		public void Write(byte b){
			if(this.escribe_en==donde_escribo.solo_consola | this.escribe_en==donde_escribo.consola_fichero){
				// Bytes are written in lowercase hex without padding, for example 10 gives "a" and
				// 255 gives "ff".
				Console.Write("{0:x}", b);
			}
			if(this.escribe_en==donde_escribo.solo_fichero | this.escribe_en==donde_escribo.consola_fichero){
				this.sw.Write("{0:x}", b);
				this.sw.Flush();
			}	
		}
		public void Write(string cadena,params object[] args){
			if(this.escribe_en==donde_escribo.solo_consola | this.escribe_en==donde_escribo.consola_fichero){
				System.Console.Write(cadena,args);
			}
			if(this.escribe_en==donde_escribo.solo_fichero | this.escribe_en==donde_escribo.consola_fichero){
				this.sw.Write(cadena,args);
				this.sw.Flush();
			}
		}
		public void WriteLine(){
			if(this.escribe_en==donde_escribo.solo_consola | this.escribe_en==donde_escribo.consola_fichero){
				System.Console.WriteLine();
			}
			if(this.escribe_en==donde_escribo.solo_fichero | this.escribe_en==donde_escribo.consola_fichero){
				this.sw.WriteLine();
				this.sw.Flush();
			}	
		}
		public void WriteLine(string cadena){
			this.Write(cadena);
			this.WriteLine();
		}
		public void WriteLine(char c){
			this.Write(c);
			this.WriteLine();
		}
		public void WriteLine(byte b){
			this.Write(b);
			this.WriteLine();
		}
		public void WriteLine(byte[] cadena){
			this.Write(cadena);
			this.WriteLine();
		}
		public void WriteLine(string cadena,params object[] args){
			this.Write(cadena,args);
			this.WriteLine();
		}
		/// <summary>
		/// Writes t in IL type syntax, adding "valuetype" or "class", then "[assembly]" when t
		/// lives outside este_assembly, then the name. Primitive and Void types take a short path
		/// that writes only their keyword.
		/// </summary>
		public void PrintTypeInIL(System.Type t,System.Reflection.Assembly este_assembly){
		
			//caso de imprimir datos primitivos
			if((t.IsPrimitive) | (t.Name.Equals("Void")) | (t.Name.Equals("Void[]"))  ){
				this.PrintPrimitiveType(t);
				return ;
			}
			// caso  en el que quiero imprimir el elemento base en el caso de los arrays  SI PUEDE HABER ypo PRIMITIVO 
			// como String[] int[]
			System.Type tipo_base;
			if(t.HasElementType){ //caso array
				tipo_base=t.GetElementType();
			}
			else{	//caso no array
				tipo_base=t;
			}
            if (tipo_base.IsValueType | tipo_base.IsEnum)
            {
                this.Write("valuetype ");
            }
            else if (tipo_base.IsClass | tipo_base.IsAbstract)
            {
                this.Write("class ");
            }

			// hace falta poner el assemlby excepto si la clase esta en el programa fuente 
			// la cual no pondras dejando asi la implementacion mas abierta
			if(!este_assembly.Equals(t.Assembly)){
				this.Write("["+t.Assembly.GetName().Name+"]");
			}
			//no es generico
			if(! t.IsGenericType){
				// Nested types use '/' in IL instead of the '+' used by reflection, so "A+B"
				// becomes "A/B".
				this.Write(t.ToString().Replace("+","/")+" ");
			}
			else{ //es generico una instancia suya
				// caso anidado implementacion clases anidadas no existen en il
				if(t.IsNested){
					// Only one level of nesting is written. A generic type nested two deep loses
					// its outermost declaring type.
					this.Write(t.Namespace+"."+t.DeclaringType.Name+"/"+t.Name);
				}
				else{ 	// no esta anidado
					this.Write(t.Namespace+"."+t.Name);
				}
				if(t.GetGenericArguments().GetLength(0)!=0){
					this.Write("< ");
					System.Type [] lista=t.GetGenericArguments();
					for(int recorrer_lista=0;recorrer_lista < lista.GetLength(0);recorrer_lista++){
						if(recorrer_lista>0){
							this.Write(", ");
						}
						// A non-primitive argument is written as a type of its own.
						if(!lista[recorrer_lista].IsPrimitive){
							this.PrintTypeInIL(lista[recorrer_lista],este_assembly);
						}
						else if(lista[recorrer_lista].IsPrimitive){
							this.PrintPrimitiveType(lista[recorrer_lista]);
						}
					}
					this.Write(" >  ");
				}// fin if elementos genericos mayor que 0
			}// fun else if es gen´ñerico
		}// fin PrintTypeInIL

		/// <summary>
		/// Same as PrintTypeInIL, except that when position is not -1 each generic argument is
		/// written as its index placeholder "!0", "!1", and so on, instead of its type.
		/// </summary>
		public void PrintTypeInILField(System.Type t,System.Reflection.Assembly este_assembly,int position){
			
			//caso de imprimir datos primitivos
			if((t.IsPrimitive) | (t.Name.Equals("Void")) | (t.Name.Equals("Void[]"))  ){
				this.PrintPrimitiveType(t);
				return ;
			}
			// caso  en el que quiero imprimir el elemento base en el caso de los arrays  SI PUEDE HABER ypo PRIMITIVO 
			// como String[] int[]
			System.Type tipo_base;
			if(t.HasElementType){ //caso array
				tipo_base=t.GetElementType();
			}
			else{	//caso no array
				tipo_base=t;
			}
            if (tipo_base.IsValueType | tipo_base.IsEnum)
            {
                this.Write("valuetype ");
            }
            else if (tipo_base.IsClass | tipo_base.IsAbstract)
            {
                this.Write("class ");
            }

			// hace falta poner el assemlby excepto si la clase esta en el programa fuente 
			// la cual no pondras dejando asi la implementacion mas abierta
			if(!este_assembly.Equals(t.Assembly)){
				this.Write("["+t.Assembly.GetName().Name+"]");
			}
			//no es generico
			if(! t.IsGenericType){
				this.Write(t.ToString().Replace("+","/")+" ");
			}
			else{ //es generico una instancia suya
				// caso anidado implementacion clases anidadas no existen en il
				if(t.IsNested){
					this.Write(t.Namespace+"."+t.DeclaringType.Name+"/"+t.Name);
				}
				else{ 	// no esta anidado
					this.Write(t.Namespace+"."+t.Name);
				}
				if(t.GetGenericArguments().GetLength(0)!=0){
					this.Write("< ");
					System.Type [] lista=t.GetGenericArguments();
					for(int recorrer_lista=0;recorrer_lista < lista.GetLength(0);recorrer_lista++){
						if(recorrer_lista>0){
							this.Write(", ");
						}
						if(position!=-1){
							this.Write("!"+recorrer_lista+" ");
						}
						else{
						if(!lista[recorrer_lista].IsPrimitive){
							this.PrintTypeInIL(lista[recorrer_lista],este_assembly);
						}
						else if(lista[recorrer_lista].IsPrimitive){
							this.PrintPrimitiveType(lista[recorrer_lista]);
						}
							}
					}
					this.Write(" >  ");
				}// fin if elementos genericos mayor que 0
			}// fun else if es gen´ñerico
		}// fin PrintTypeInILField


		/// <summary>
		/// Types that are not listed, for example Double[], write nothing at all, and the caller
		/// gets no signal.
		/// </summary>
		public void PrintPrimitiveType(System.Type t){
			
			if(t.Name.Equals("Boolean")){
				this.Write("bool ");
			}
			else if(t.Name.Equals("Object")){
				this.Write("object ");
			}
			else if(t.Name.Equals("Object[]")){
				this.Write("object[] ");
			}

			else if(t.Name.Equals("Char")){
				this.Write("char ");
			}
			else if(t.Name.Equals("Char[]")){
				this.Write("char[] ");
			}

            else if (t.Name.Equals("Int32"))
            {
                this.Write("int32 ");
            }
            else if (t.Name.Equals("Int32[]"))
            {
                this.Write("int32[] ");
            }
            else if (t.Name.Equals("Int64"))
            {
                this.Write("int64 ");
            }
			else if(t.Name.Equals("Double")){
				this.Write("float64 ");
			}
			else if(t.Name.Equals("Single")){
				this.Write("float32 ");
			}
			else if(t.Name.Equals("Float")){
				this.Write("float32 ");
			}
			else if(t.Name.Equals("Float32")){
				this.Write("float32 ");
			}

            else if (t.Name.Equals("UInt64"))
            {
                this.Write("uint64 ");
            }
            else if (t.Name.Equals("UInt32"))
            {
                this.Write("unsigned int32 ");
            }
            else if (t.Name.Equals("UInt16"))
            {
                this.Write("unsigned int16 ");
            }
            else if (t.Name.Equals("SByte"))
            {
                this.Write("int8 ");
            }
            else if (t.Name.Equals("Int64[]"))
            {
                this.Write("int64[] ");
            }

            else if (t.Name.Equals("Int16"))
            {
                this.Write("int16 ");
            }
            else if (t.Name.Equals("Int16[]"))
            {
                this.Write("int16[] ");
            }

			else if(t.Name.Equals("Void")){
				this.Write("void ");
			}
			else if(t.Name.Equals("Void[]")){
				this.Write("void[] ");
			}
			else if(t.Name.Equals("String")){
				this.Write("string ");
			}
			else if(t.Name.Equals("String[]")){
				this.Write("string[] ");
			}

			else if(t.Name.Equals("Byte")){
				this.Write("unsigned int8 ");
			}
			else if(t.Name.Equals("Byte[]")){
				this.Write("unsigned int8[] ");
			}
            else if (t.Name.Equals("IntPtr"))
            {
                this.Write("native int ");
            }
            else if (t.Name.Equals("IntPtr[]"))
            {
                this.Write("native int[] ");
            }
            else if (t.Name.Equals("UIntPtr"))
            {
                this.Write("native unsigned int ");
            }


		}
		//true si lo ha hecho false si no se ha podido hacer opcion true box
		//false unbox
		public  bool BoxUnBox(int sentido,System.Type tipo){
			bool hecho_box=false;
			int puesto_tipo_conocido=1; // en un array no hemos diferenciado entre 
			// tipos primitivos y los array de esos tipos primitivos
			if(sentido==1){
					puesto_tipo_conocido=0;
			}
			for (int posicion = 0; posicion <array_box.GetLength(0) && !hecho_box ; posicion++) {
				// The name is cut at the first '[' or '&', so "Int32[]" and "Int32&" both match
				// the "Int32" row. Both directions look up the runtime name, in column 1.
				if(array_box[posicion,1].Equals(Formateador.SinCorchetes(tipo.Name))){					
					if(sentido==0){					
                        this.Write("  box [mscorlib]System."+array_box[posicion,puesto_tipo_conocido]);
					}// fin sentido==0
					else{//sentido unbox
						// For "String[]" the index is 6 and the suffix "[]" is appended, giving
						// "castclass string[]". With no '&' or '[' the index is -1 and nothing is
						// appended.
						int indice=tipo.Name.IndexOfAny("&[".ToCharArray());
                        // Reference types such as string and object get castclass. Value types get
                        // unbox followed by ldobj, which puts the value itself on the stack.
                        if (tipo.IsClass)
                        {
                            //todo a partir de indice debe ser añadido pues es un array o un elemento pasado por referencia
                            //he decidido reconocer correctamente arrays de referencias aunque IL Disassembler
                            // falle devolviendome en algunos casos de arrays de referencias solo un elemento
                            // y no un array
                            string cadena_extension_array = (indice == -1)?"" : tipo.Name.Substring(indice);
                            this.WriteLine("castclass " +array_box[posicion,puesto_tipo_conocido]+cadena_extension_array);
                        }
                        else
                        {
                            this.WriteLine("  unbox " +array_box[posicion,puesto_tipo_conocido]);
                            this.WriteLine("  ldobj " + array_box[posicion, puesto_tipo_conocido]);
                        }
					}
					// The first matching row ends the loop, so at most one instruction sequence is
					// written. Returns false when no row matches, and nothing is written in that
					// case.
					hecho_box=true;
				}//fin comparar cadena
			}
			
			return hecho_box;
		}// fin metodo

		public void BoxPrimitiveEnum(System.Type tipo){
			if(tipo.IsPrimitive){
                // ToString gives the full name, for example "System.Int32".
                this.WriteLine("box [mscorlib]"+tipo.ToString());
			}
			// An enum is boxed as its underlying type.
			if(tipo.IsEnum){
				this.WriteLine("box [mscorlib]"+Enum.GetUnderlyingType(tipo).ToString());
			}
		}
		public void UnBoxPrimitiveEnum(System.Type tipo){
			if(tipo.IsPrimitive){
				// unbox.any leaves the value on the stack in one instruction, which the unbox and
				// ldobj pair does in BoxUnBox.
				this.WriteLine("unbox.any [mscorlib]"+tipo.ToString());
			}
			if(tipo.IsEnum){
				this.WriteLine("unbox.any [mscorlib]"+Enum.GetUnderlyingType(tipo).ToString());
			}
		}
	} //fin class escritor
}// fin namespace utilidades
