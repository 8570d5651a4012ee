/*
 * Converts a parsed program, unit or library syntax tree into a typed semantic tree. Names are
 * resolved against this tree's declarations, against units it uses, and against .NET types from
 * loaded assemblies. A constructor resets the shared TreeConverter registries unless it is
 * building a used unit, then calls CreateSemanticTree. CreateSemanticTree loads assemblies,
 * converts used units recursively and merges their exports, then converts its own types, aliases,
 * constants, globals and functions in that order. Expressions and statements pass through
 * ConvertExpressionNode and ConvertStatementNode, which read the scope state held in Variables,
 * LocalVars, Consts and TypeList; that state is swapped and restored around blocks and function
 * bodies. Dotted identifiers go through ConvertIdentNode and ConvertSubIdentNode, which match
 * reflection members by lowercased name and by assignable argument types.
 */
using System;
using System.IO;
using System.Reflection;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using ASyntaxTree;
using ASemanticTree;
using CommonUnit;
using PABCSystem;

namespace TreeConverter
{
    /// <summary>
    /// Given a unit name as written in a uses list and the directory of the file that names it,
    /// returns that unit's parsed tree. CreateSemanticTree calls it only for units that no
    /// converter has registered yet.
    /// </summary>
    public delegate UnitTree GetSyntaxTreeProc(string name, string InDirectory);
	/// <summary>
	/// One instance converts one syntax tree. Instances built for used units share the static
	/// registries on TreeConverter, so assemblies, types and converted units are loaded once per
	/// compilation.
	/// </summary>
	public class GConverter
	{
        #region FieldsAndProperties
        /// <summary>
        /// Handed unchanged to the converters created for used units, so every level of a uses
        /// chain fetches trees the same way.
        /// </summary>
        internal GetSyntaxTreeProc GetSyntaxTree;

        /// <summary>
        /// The input tree. CreateSemanticTree reads it through its Generic_* lists and
        /// MainFunction.
        /// </summary>
        public ProgramNode SyntaxTree;
        /// <summary>
        /// The output tree, built by CreateSemanticTree. Converters of units that use this one read
        /// its function list and global list.
        /// </summary>
        public SProgramNode SemanticTree;
        /// <summary>
        /// Lowercased type names declared in this tree, plus names copied from used units, mapped
        /// to resolved .NET types. ConvertTypeExpressionNode checks this map before the global type
        /// registry.
        /// </summary>
        protected internal Dictionary<string, Type> TypeList;
        /// <summary>
        /// Names registered by VarToList in the innermost open block. A StatementsNode swaps in a
        /// fresh list and, when the block ends, removes every name in it from Variables.
        /// </summary>
        internal List<string> LocalVars;

        /// <summary>
        /// Every variable in scope, keyed by lowercased name: globals imported from used units, own
        /// globals, parameters, "result", and block locals. A function body works on a filtered
        /// copy of this map.
        /// </summary>
        internal Dictionary<string, SVariableNode> Variables;
        /// <summary>
        /// Lowercased constant name mapped to its converted expression. Each reference returns this
        /// same node object rather than converting the expression again.
        /// </summary>
        internal Dictionary<string, SExprNode> Consts;
        /// <summary>
        /// Maps each syntax function to its converted node. An entry is made before the function's
        /// body is converted, which lets recursive calls resolve and stops CreateSemanticTree from
        /// converting a function that GetSelfFunction already converted.
        /// </summary>
        internal Dictionary<FunctionNode, SFunctionNode> Methods;

        /// <summary>
        /// Maps a lowercased alias to a lowercased namespace. GetType swaps the alias for the
        /// namespace when the alias is the first segment of a type name.
        /// </summary>
        internal Dictionary<string, string> usesAliases;
        /// <summary>
        /// Functions exported by used units. GetSelfFunction searches these before this tree's own
        /// functions.
        /// </summary>
        internal List<SFunctionNode> OtherMethods;
        /// <summary>
        /// Lowercased uses entries that matched a namespace known from loaded assemblies.
        /// </summary>
        internal List<string> usesNamespaces;

        /// <summary>
        /// Label names of the function being converted, index-parallel with Labels. Both lists are
        /// replaced for each function body and restored afterwards.
        /// </summary>
        internal List<string> LabelsName;
        /// <summary>
        /// Label nodes, index-parallel with LabelsName. A node can be created by either its goto or
        /// its definition, whichever is converted first.
        /// </summary>
        internal List<SLabelNode> Labels;
        #endregion
    #region InitInterface
        /// <summary>
        /// Builds nothing. Every scope field stays null until CreateSemanticTree runs.
        /// </summary>
        protected internal GConverter()
        {
            Initialize();
        }

        /// <summary>
        /// Pass Recursive as true only for a used unit, so the assemblies, types and units
        /// registered by the outer converter survive. False starts a fresh compilation.
        /// </summary>
        public GConverter(ProgramNode Prog, GetSyntaxTreeProc GetSyntaxTree, bool Recursive)
		{
            Initialize();
			if (!Recursive)
			{
				// Resets every shared registry. Later steps depend on these lists existing:
				// loading assemblies adds to Assemblies, Types and namespaces, and registering a
				// unit adds to AllUnits.
				TreeConverter.Types = new Dictionary<string, Type>();
				TreeConverter.Assemblies = new List<Assembly>();
				TreeConverter.namespaces = new List<string>();
				TreeConverter.AllUnitsFilenames = new List<string>();
				TreeConverter.AllUnits = new List<GConverter>();
			}
			this.GetSyntaxTree = GetSyntaxTree;
			SyntaxTree = Prog;
			CreateSemanticTree();
		}

        /// <summary>
        /// Behaves like the three-argument constructor with Recursive set to false.
        /// </summary>
        public GConverter(ProgramNode Prog, GetSyntaxTreeProc GetSyntaxTree)
        {
            Initialize();
            TreeConverter.Types = new Dictionary<string, Type>();
            TreeConverter.Assemblies = new List<Assembly>();
            TreeConverter.namespaces = new List<string>();
            TreeConverter.AllUnitsFilenames = new List<string>();
            TreeConverter.AllUnits = new List<GConverter>();
            this.GetSyntaxTree = GetSyntaxTree;
            SyntaxTree = Prog;
            CreateSemanticTree();
        }

        
        /// <summary>
        /// The order of steps matters. Assemblies are loaded before any type is resolved. The unit
        /// registers itself before its uses are walked. Imports are merged before its own types,
        /// constants and globals, so those can refer to imported names. Globals exist before
        /// functions, because function scopes copy the globals in.
        /// </summary>
        internal void CreateSemanticTree()
		{
			// Any tree that is neither a unit nor a library is cast to ProgramTree to read its
			// name.
			if (SyntaxTree is UnitTree)
			{
				SemanticTree = new SUnitTree();
				((SUnitTree)(SemanticTree)).UnitName = ((UnitTree)(SyntaxTree)).UnitName;
			}
			else if (SyntaxTree is LibraryTree)
			{
				SemanticTree = new SLibraryTree();
				((SLibraryTree)(SemanticTree)).LibraryName = ((LibraryTree)(SyntaxTree)).LibraryName;
			}
			else
			{
				SemanticTree = new SProgramTree();
				((SProgramTree)(SemanticTree)).ProgramName = ((ProgramTree)(SyntaxTree)).ProgramName;
			}
			// Fresh containers for this tree. Each later step only adds to them.
			SemanticTree.GlobalVarList = new List<SGlobalVarNode>();
			SemanticTree.SGeneric_Functions = new List<SFunctionNode>();
			SemanticTree.UsedUnits = new List<SProgramNode>();
			TypeList = new Dictionary<string, Type>();
			LocalVars = new List<string>();

			Variables = new Dictionary<string, SVariableNode>();
			Consts = new Dictionary<string, SExprNode>();
			Methods = new Dictionary<FunctionNode, SFunctionNode>();

			usesAliases = new Dictionary<string, string>();

			// mscorlib is requested by every converter. AssemblyLoader returns early once an
			// assembly is registered, so only the first request loads it. The syntax tree is
			// passed as the location, which gives the source file's directory as a search path and
			// a position for the not-found error.
			LoadAssembly("mscorlib.dll", SyntaxTree);
            // Compiler directives whose name is "reference", in any letter case, load the assembly
            // file named in their value, using the directive itself as the error location.
            foreach (CompilerDirective ee in CommonUnit.CommonUnit.Options.CompilerDirectives)
            {
                if (ee.Name.ToLower() == "reference")
                    LoadAssembly(ee.Value, ee); 
            }


			OtherMethods = new List<SFunctionNode>();

			usesNamespaces = new List<string>();
			if (SyntaxTree is UnitTree) // модуль известен до разбора своих uses, и взаимные uses не повторяют его разбор
			{
				// AllUnits and AllUnitsFilenames are kept index-parallel. The lookup below finds a
				// unit by file name without extension, then takes the converter at the same index.
				TreeConverter.AllUnits.Add(this);
				TreeConverter.AllUnitsFilenames.Add(Path.GetFileNameWithoutExtension(SyntaxTree.SourceFilename));
			}
			// A uses entry that matches a known namespace, compared in lowercase, is recorded as a
			// namespace. Any other entry is treated as a unit name and compared case-sensitively
			// with file names. An entry naming the current file is ignored.
			foreach (IdentNode i in SyntaxTree.Generic_Uses)
			{
				if (TreeConverter.namespaces.Contains(i.ToString().ToLower()))
					usesNamespaces.Add(i.ToString().ToLower());
				else
				{
					if (Path.GetFileNameWithoutExtension(SyntaxTree.SourceFilename) != i.ToString())
					{
                        GConverter ug;
                        // In a mutual uses, the converter found here is still inside its own uses
                        // loop. Its types, constants, globals and functions have not been
                        // converted yet, so nothing of those is copied from it.
                        if (TreeConverter.AllUnitsFilenames.Contains(i.ToString()))
                        {
                            ug = TreeConverter.AllUnits[TreeConverter.AllUnitsFilenames.IndexOf(i.ToString())];
                        }
                        else
                        {
                            // A new unit is looked up relative to the directory of the file that
                            // uses it. A recursive converter shares the registries, so it does not
                            // reload assemblies or reconvert units that are already known.
                            UnitTree Tree = GetSyntaxTree(i.ToString(), Path.GetDirectoryName(SyntaxTree.SourceFilename));
                            ug = new GConverter(Tree, GetSyntaxTree, true);
                        }
                        // Imported functions go to OtherMethods, not into this tree's own function
                        // list. Globals are registered through VarToList, which throws if two
                        // sources declare the same name. Constants and types use the indexer, so a
                        // later unit overwrites an earlier unit's entry with the same name.
                        SemanticTree.UsedUnits.Add(ug.SemanticTree);
                        foreach (SFunctionNode e in ug.SemanticTree.SGeneric_Functions)
                            OtherMethods.Add(e);
                        foreach (SGlobalVarNode e in ug.SemanticTree.GlobalVarList)
                            VarToList(e.Name, e);
                        foreach (KeyValuePair<string, SExprNode> kvp in ug.Consts)
                            Consts[kvp.Key] = kvp.Value;
                        foreach (KeyValuePair<string, Type> kvp in ug.TypeList)
                            TypeList[kvp.Key] = kvp.Value;
                    }
				}
			}
			// Imported types are already in TypeList, so declaring a type whose lowercased name
			// matches an imported type raises the redeclaration error. Types are converted in
			// declaration order, so a type can only refer to types declared earlier.
			for (int iInd = 0; iInd <= SyntaxTree.Generic_Types.Count - 1; iInd++)
			{
				if (!TypeList.ContainsKey(SyntaxTree.Generic_Types[iInd].Name.ToLower()))
					TypeList.Add(SyntaxTree.Generic_Types[iInd].Name.ToLower(), ConvertTypeExpressionNode(SyntaxTree.Generic_Types[iInd].Expr));
				else
				{
					
					throw new SemanticException(String.Format("повторное обьявление {0}", SyntaxTree.Generic_Types[iInd].Name), SyntaxTree.Generic_Types[iInd]);
				}
			}
			// An alias must point at a namespace found in a loaded assembly. A repeated alias key
			// makes Dictionary.Add throw an ArgumentException instead of a SemanticException.
			foreach (KeyValuePair<IdentNode, IdentNode> i in SyntaxTree.Generic_UsesAliases)
			{
				if (TreeConverter.namespaces.Contains(i.Value.ToString().ToLower()))
					usesAliases.Add(i.Key.ToString().ToLower(), i.Value.ToString().ToLower());
				else
				{
                    
					throw new SemanticException(String.Format( "{0} не являеться namespace{1}ом", i.Key.ToString(), '\''), i.Key);
				}
			}
            // Constants are converted in order, so one can refer to an earlier one. A name
            // repeated here, or one already imported from a used unit, makes Dictionary.Add throw.
            foreach (ConstNode c in SyntaxTree.Generic_Const)
                Consts.Add(c.Name.ToLower(), ConvertExpressionNode(c.Expr));
            int generic_varsInd;
			// Only TypeVarNode entries produce globals at this step. Other entries in Generic_Vars
			// are passed over.
			for (generic_varsInd = 0; generic_varsInd <= SyntaxTree.Generic_Vars.Count - 1; generic_varsInd++)
			{
				if (SyntaxTree.Generic_Vars[generic_varsInd] is TypeVarNode)
				{
					TypeVarNode tvn = ((TypeVarNode)SyntaxTree.Generic_Vars[generic_varsInd]);
					// The node is added to GlobalVarList, so it is an SGlobalVarNode. Function
					// scopes keep variables of that kind, which is how functions see globals.
					SGlobalDeclareNode gdn = new SGlobalDeclareNode();
					gdn.Name = tvn.Name;
					gdn._Type = ConvertTypeExpressionNode(SyntaxTree.Generic_Vars[generic_varsInd].Expr);
					VarToList(gdn.Name, gdn);
					SemanticTree.GlobalVarList.Add(gdn);
				}
			}

			// Main is placed at index 0 and converted before any other function. Functions it
			// calls are converted on demand by GetSelfFunction and appended after it.
			if (SemanticTree is SProgramTree)
				SemanticTree.SGeneric_Functions.Insert(0, CreateMainFunctionNode());
            // Functions already in Methods were converted on demand during earlier bodies and
            // appended to the list at that point. Skipping them keeps each function in the list
            // once, in order of first use.
            foreach (FunctionNode i in SyntaxTree.Generic_Functions)
            {
                if (!Methods.ContainsKey(i))
                    SemanticTree.SGeneric_Functions.Add(ConvertFunctionNode(i));
            }

		}
        #endregion

        #region MemebersAndMethods
        /// <summary>
        /// Called by every constructor. It does no work.
        /// </summary>
        public void Initialize()
        {
        }

        /// <summary>
        /// Returns the directory of the assembly that defines System.Object, which is the runtime's
        /// own library directory. AssemblyLoader searches it last.
        /// </summary>
        internal string GetStandartAssemblyPath()
        {
            string path = "";
            path = Path.GetDirectoryName(Assembly.GetAssembly(typeof(System.Object)).ManifestModule.FullyQualifiedName);
            return path;
        }
        /// <summary>
        /// Registers each public top-level type in the shared Types map under its lowercased
        /// "namespace.name", or under its bare name when it has no namespace. Nested types have
        /// IsPublic false, so they are skipped. Each namespace is recorded once. Two types with the
        /// same lowercased key make Types.Add throw.
        /// </summary>
        internal void InitNamespaces(Assembly _Assembly)
        {
            Type[] TS;
            TS = _Assembly.GetTypes();
            foreach (Type t in TS)
            {
                if ((t.IsVisible) &&  (t.IsPublic))
                {
                    if (t.Namespace == null) // тип вне пространства имён - по одному имени
                    {
                        TreeConverter.Types.Add(t.Name.ToLower(), t);
                        continue;
                    }
                    TreeConverter.Types.Add(t.Namespace.ToLower() + "." + t.Name.ToLower(), t);
                    if (!TreeConverter.namespaces.Contains(t.Namespace.ToLower()))
                        TreeConverter.namespaces.Add(t.Namespace.ToLower());
                }
            }
        }

        /// <summary>
        /// Assembly resolution is delegated to AssemblyLoader, which uses this converter's standard
        /// assembly path and calls back into InitNamespaces.
        /// </summary>
        internal void LoadAssembly(string Name, Location Loc)
        {
            AssemblyLoader.LoadAssembly(this, Name, Loc);
        }

        /// <summary>
        /// The name is lowercased, added to Variables, and recorded in the current block's
        /// LocalVars so it is dropped when that block ends. Variables already holds globals and
        /// outer locals, so reusing any visible name throws a plain Exception with no source
        /// location.
        /// </summary>
        internal void VarToList(string Name, SVariableNode Variable)
        {
            Name = Name.ToLower();
            if (!Variables.ContainsKey(Name))
            {
                Variables.Add(Name, Variable);
                LocalVars.Add(Name);
            }
            else
                throw new Exception("Повторное обьявление переменной " + Name);
        }
        
		/// <summary>
		/// Expects a lowercased dotted name and returns null when nothing matches. If the first
		/// segment is an alias, the alias is replaced by its namespace; for example, alias "sio"
		/// for "system.io" turns "sio.file" into "system.io.file". The name is then looked up
		/// directly, and finally with each uses entry as a prefix, so "console" with uses "system"
		/// finds "system.console".
		/// </summary>
		internal Type GetType(string typeName)
		{
			Type _type = null;
			string[] parts = typeName.Split('.');
			foreach (string id in usesAliases.Keys)
			{
				// The comparison is case-sensitive and works because callers pass lowercase names
				// and alias keys are stored lowercase.
				if (parts[0] == id)
				{
					typeName = usesAliases[id];
					for (var i = 1; i <= parts.Length - 1; i++)
						typeName = typeName + "." + parts[i];
				}
			}
			if (TreeConverter.Types.ContainsKey(typeName))
				_type = TreeConverter.Types[typeName];
			else
			{
				foreach (IdentNode i in SyntaxTree.Generic_Uses)
				{
					if (TreeConverter.Types.ContainsKey(i.ToString().ToLower() + "." + typeName))
					{
						_type = TreeConverter.Types[i.ToString().ToLower() + "." + typeName];
						break;
					}
				}
			}
			return _type;
		}

        /// <summary>
        /// A named type is looked up in TypeList first, then in the global registry through
        /// GetType. An array type converts its element type recursively and calls MakeArrayType.
        /// For example, an array whose element is the reference "system.string" becomes
        /// typeof(string[]), which is how Main's parameter is built. Any other kind of type
        /// expression throws.
        /// </summary>
        internal Type ConvertTypeExpressionNode(TypeExpression TypeExpr)
        {
            Type _Type;
            if (TypeExpr is TypeExpressionRef)
            {
				if (TypeList.ContainsKey(((TypeExpressionRef)(TypeExpr)).TypeName.ToLower()))
					_Type = TypeList[((TypeExpressionRef)(TypeExpr)).TypeName.ToLower()];
				else
                {
					_Type = GetType(((TypeExpressionRef)(TypeExpr)).TypeName.ToLower());
                    if (_Type == null)
                        throw new SemanticException("не cуществует такого типа " + ((TypeExpressionRef)(TypeExpr)).TypeName, TypeExpr);
                }
            }
            else
            {
                if (TypeExpr is TypeExprArray)
                {
                    _Type = ConvertTypeExpressionNode(((TypeExprArray)(TypeExpr)).OfType).MakeArrayType();
                }
                else
                    throw new SemanticException("не могу узнать тип типового выражения " + TypeExpr.GetType().ToString(), TypeExpr);
            }
            return _Type;
        }

        /// <summary>
        /// Matches only when the counts are equal and each declared type accepts the argument type
        /// by IsAssignableFrom. No conversions apply: an int argument does not match a double
        /// parameter, and a nil argument, typed Object, only matches object parameters. Two empty
        /// arrays match.
        /// </summary>
        internal bool ParametersMatch(Type[] parameters, ParameterInfo[] ParametersInfo)
        {
            bool result = true;
            if (ParametersInfo.Length == parameters.Length)
            {
                for (var i = 0; i <= parameters.Length - 1; i++)
                    if (!ParametersInfo[i].ParameterType.IsAssignableFrom(parameters[i]))
                    {
                        result = false;
                        break;
                    }
            }
            else
                result = false;
            return result;
        }

        /// <summary>
        /// Walks the public instance and static methods in reflection order and returns the first
        /// whose lowercased name equals mthdName and whose parameters accept the argument types.
        /// Among applicable overloads the first one listed wins, not the most specific. Returns
        /// null when none fits.
        /// </summary>
        internal MethodInfo GetMethod(Type _type, string mthdName, Type[] ParamTypes)
        {
            MethodInfo mthd = null;
            foreach (MethodInfo mthdInfo in _type.GetMethods())
                if (mthdInfo.Name.ToLower() == mthdName)
                    if (ParametersMatch(ParamTypes, mthdInfo.GetParameters()))
                    {
                        mthd = mthdInfo;
                        break;
                    }
            return mthd;
        }

        /// <summary>
        /// Works like GetMethod, matching index parameters. An ordinary property has no index
        /// parameters, so it matches an empty type array.
        /// </summary>
        internal PropertyInfo GetProperty(Type _type, string propName, Type[] ParamTypes)
        {
            PropertyInfo prop = null;
            foreach (PropertyInfo propInfo in _type.GetProperties())
                if (propInfo.Name.ToLower() == propName)
                    if (ParametersMatch(ParamTypes, propInfo.GetIndexParameters()))
                    {
                        prop = propInfo;
                        break;
                    }
            return prop;
        }

        /// <summary>
        /// Resolves segment IdentParseIndex of Ident as a member of _type. It tries a method, then
        /// a property, then a constant field, then a public static field. Square brackets on the
        /// result index an array. The remaining segments, or a SubIdentNode chained after brackets,
        /// are resolved recursively against the member's type and linked through SDotNode, whose
        /// FirstStmt is the object and whose SecondStmt is the member.
        /// </summary>
        internal SStmtNode ConvertSubIdentNode(Type _type, IdentNode Ident, int IdentParseIndex, bool ForRead)
        {
            SStmtNode stmt = null;
            // An empty identifier list would make the indexing below fail, so it is rejected
            // first.
            if (Ident.IdentList.Count < 1)
                throw new SemanticException("ожидался идентификатор", Ident);
            string IdentName = Ident.IdentList[IdentParseIndex];
            string ln = IdentName.ToLower();
            Type[] TypeExprList = new Type[Ident.IdentList.Count - 1 == IdentParseIndex ? Ident.BracketList.Count : 0]; // скобки - у последнего члена
            List<SExprNode> PassedParameters = new List<SExprNode>();
            Type[] ArrindexList = new Type[Ident.IdentList.Count - 1 == IdentParseIndex ? Ident.SquareBracketList.Count : 0];
            List<SExprNode> Index = new List<SExprNode>();
            // Arguments are converted only for the last segment. For an earlier segment, both type
            // arrays are empty, so in "a.b.c(x)" the member b must be a parameterless method or a
            // non-indexed property.
            if (Ident.IdentList.Count - 1 == IdentParseIndex)
            {
                for (var i = 0; i <= Ident.BracketList.Count - 1; i++)
                {
                    SExprNode p = ConvertExpressionNode(Ident.BracketList[i]);
                    PassedParameters.Add(p);
                    TypeExprList[i] = p._Type;
                }
                for (var i = 0; i <= Ident.SquareBracketList.Count - 1; i++)
                {
                    SExprNode p = ConvertExpressionNode(Ident.SquareBracketList[i]);
                    ArrindexList[i] = p._Type;
                    Index.Add(p);
                }
            }
            // Methods are tried before properties, so a method wins over a same-named property.
            // Square-bracket indices are not method arguments. A last segment with only square
            // brackets can match a parameterless method, and an array result is then indexed
            // below.
            MethodInfo method = GetMethod(_type, ln, TypeExprList);
            if (method != null)
            {
                SCallOtherFunctionNode mthdNode = new SCallOtherFunctionNode();
                mthdNode.MthdInfo = method;
                mthdNode._Type = method.ReturnType;
                mthdNode.PassedParameters = PassedParameters;
                stmt = mthdNode;
            }
            else
            {
                // The types of the square-bracket arguments are matched against the property's
                // index parameters. A non-indexed property matches only when there are no square
                // brackets.
                PropertyInfo prop = GetProperty(_type, ln, ArrindexList);
                if (prop != null)
                {
                    SPropertyNode propNode = new SPropertyNode();
                    propNode.PassedParameters = Index;
                    // Assignment targets are resolved with ForRead false, so the node records
                    // whether the property is read or written.
                    propNode.NeedRead = ForRead;
                    propNode.Prop = prop;
                    propNode._Type = prop.PropertyType;
                    stmt = propNode;
                }
                else
                {
                    // flds holds every public static member. br holds the members named IdentName
                    // in any case, static or instance. Only a single match is used, so overloaded
                    // names and instance fields leave stmt null, and the unknown-identifier error
                    // is raised.
                    MemberInfo[] flds = _type.GetMembers(BindingFlags.Public | BindingFlags.Static);
                    MemberInfo[] br = _type.GetMember(IdentName, BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance | BindingFlags.IgnoreCase);
                    if (br.Length == 1 && br[0] is FieldInfo && ((FieldInfo)br[0]).IsLiteral)
                    { // константа (член перечисления, const) даёт своё значение
                        // Reads the compile-time value. An enum member yields its underlying
                        // number; for example, a member with value 2 becomes an SIntegerLiteral 2
                        // typed as the enum, because the node's type is set from the field type
                        // afterwards.
                        object value = ((FieldInfo)br[0]).GetRawConstantValue();
                        if (value is double)
                        {
                            SRealLiteral realValue = new SRealLiteral();
                            realValue.Value = (double)value;
                            stmt = realValue;
                        }
                        else if (value is string || value is float || value is long || value is ulong || value is uint)
                        { // такое значение литералы не несут: его загружает генератор
                            SFieldNode constValue = new SFieldNode();
                            constValue.Field = (FieldInfo)br[0];
                            stmt = constValue;
                        }
                        else
                        {
                            // Every remaining constant kind, such as int, short, byte, char, bool
                            // or an enum value, is folded through Convert.ToInt32. A char gives
                            // its code and a bool gives 1 or 0.
                            SIntegerLiteral intValue = new SIntegerLiteral();
                            intValue.Value = Convert.ToInt32(value);
                            stmt = intValue;
                        }
                        ((SExprNode)stmt)._Type = ((FieldInfo)br[0]).FieldType;
                    }
                    else
                    if (br.Length == 1)
                    for (var i = 0; i <= flds.Length - 1; i++)
                    {
                        // br[0] becomes a field node only if it appears among the public static
                        // members.
                        if (flds[i] == br[0] && br[0] is FieldInfo)
                        { // статическое поле читается из самого поля
                            SFieldNode field = new SFieldNode();
                            field.Field = (FieldInfo)br[0];
                            field._Type = field.Field.FieldType;
                            stmt = field;
                        }
                    }
                }
            }
            // The message carries the lowercased name.
            if (stmt == null)
                throw new SemanticException("Неизвестный идентификатор " + ln, Ident);
            // array access
            // индекс к массивама, и это точно массив
            if ((Index.Count > 0) && (Ident.IdentList.Count - 1 == IdentParseIndex))
                if (stmt is SExprNode && TreeConverter_implementation______.TreeConverter_implementation______.NoVoidOrNil(((SExprNode)(stmt))._Type))
                    if (((SExprNode)(stmt))._Type.IsArray)
                    {
                        // Every square-bracket expression goes into Index, but the element type is
                        // taken one level down. The wrap happens only when the resolved member's
                        // type is an array.
                        SArrayElemNode arr = new SArrayElemNode();
                        arr.Arr = ((SExprNode)(stmt));
                        arr.Index = Index;
                        arr._Type = ((SExprNode)(stmt))._Type.GetElementType();
                        stmt = arr;
                    }
            // это тогда, когда нужно обратиться к свойству свойства, свойству метода и т.д.
            if (Ident.IdentList.Count - 1 > IdentParseIndex)
            {
                // The next dotted segment is resolved against the type of the current member. When
                // the NoVoidOrNil check on that type fails, the error says the member returns
                // nothing, so no dot may follow it.
                if (stmt is SExprNode && TreeConverter_implementation______.TreeConverter_implementation______.NoVoidOrNil(((SExprNode)(stmt))._Type))
                {
                    SExprNode s = ((SExprNode)(stmt));
                    stmt = new SDotNode();
                    ((SDotNode)(stmt)).FirstStmt = s;
                    ((SDotNode)(stmt)).SecondStmt = ConvertSubIdentNode(s._Type, Ident, IdentParseIndex + 1, ForRead);
                    // The dot node takes the type of its last member, so a chain such as "a.b.c"
                    // is typed as c.
                    if (((SDotNode)(stmt)).SecondStmt is SExprNode)
                        ((SDotNode)(stmt))._Type = ((SExprNode)(((SDotNode)(stmt)).SecondStmt))._Type;
                }
                else
                {
                    throw new SemanticException(String.Format("{0} не возвращает ничего, поэтому точка после него запрещена", IdentName), Ident);
                }
            }
            else
            {
                // Handles a member chained after the last segment's brackets, as in "f(x).g". The
                // sub node is parsed from its own first segment.
                if (Ident.SubIdentNode != null)
                {
                    if (stmt is SExprNode && TreeConverter_implementation______.TreeConverter_implementation______.NoVoidOrNil(((SExprNode)(stmt))._Type))
                    {
                        SExprNode s = ((SExprNode)(stmt));
                        stmt = new SDotNode();
                        ((SDotNode)(stmt)).FirstStmt = s;
                        ((SDotNode)(stmt)).SecondStmt = ConvertSubIdentNode(s._Type, Ident.SubIdentNode, 0, ForRead);
                        if (((SDotNode)(stmt)).SecondStmt is SExprNode)
                            ((SDotNode)(stmt))._Type = ((SExprNode)(((SDotNode)(stmt)).SecondStmt))._Type;
                    }
                    else
                    {
                        throw new SemanticException(String.Format("{0} не возвращает ничего, поэтому точка после него запрещена", IdentName), Ident);
                    }
                }
            }

            return stmt;
        }

        /// <summary>
        /// Lowercases the name before looking it up, so lookups ignore case. A missing name raises
        /// a SemanticException at Loc.
        /// </summary>
        internal SVariableNode GetVar(string Name, Location Loc)
		{
			Name = Name.ToLower();
			
			if (Variables.ContainsKey(Name))
				return Variables[Name];
			else
				throw new SemanticException("необъявленная переменная \"" + Name + "\"", Loc);
		}

        /// <summary>
        /// Expects a lowercased name. It checks only that a function of that name exists, among
        /// this tree's functions or those of used units, without looking at parameters.
        /// GetSelfFunction does the overload check.
        /// </summary>
        internal Boolean SelfFunctionExist(string Name)
        {
            Boolean result = false;
            for (var i = 0; i <= SyntaxTree.Generic_Functions.Count - 1; i++)
                if (SyntaxTree.Generic_Functions[i].Name.ToLower() == Name)
                {
                    result = true;
                    break;
                }
            for (var i = 0; i <= OtherMethods.Count - 1; i++)
                if (OtherMethods[i].Name.ToLower() == Name)
                {
                    result = true;
                    break;
                }
            return result;
        }

		/// <summary>
		/// Builds a node for a function imported from an unmanaged DLL; the node has no body. The
		/// character set name must be one of the four lowercase keys exactly; a missing name
		/// defaults to Unicode, and an unknown name throws. A parameter list naming several
		/// parameters yields one node per name, all sharing one converted type.
		/// </summary>
		internal SNativeFunctionNode ConvertFunctionNode(NativeFunctionNode Func) {
            SNativeFunctionNode result = new SNativeFunctionNode();
            result.Name = Func.Name;
            result.DllName = Func.DllName;
            result.DllNameMethod = Func.DllNameMethod;
            if (Func.CharSet != null)
            {
                // The table is rebuilt on every call. Func.CharSet is not lowercased, so a name
                // written in a different letter case is reported as undefined.
                Dictionary<string, CharSet> charsets = new Dictionary<string, CharSet>();
                charsets.Add("ansi", System.Runtime.InteropServices.CharSet.Ansi);
                charsets.Add("auto", System.Runtime.InteropServices.CharSet.Auto);
                charsets.Add("none", System.Runtime.InteropServices.CharSet.None);
                charsets.Add("unicode", System.Runtime.InteropServices.CharSet.Unicode);
                if (charsets.ContainsKey(Func.CharSet))
                    result.CharSet = charsets[Func.CharSet];
                else
                    throw new Exception("не определена кодировка вызова подпрограммы из неуправляемой dll");
            }
            else
                result.CharSet = System.Runtime.InteropServices.CharSet.Unicode;
			// A procedure gets void as its return type, so callers can test ReturnType without
			// checking IsFunction.
			if (Func.IsFunction)
				result.ReturnType = ConvertTypeExpressionNode(Func.ReturnType);
			else
				result.ReturnType = typeof(void);
			// Parameters are flattened in order. For example, a list of two names followed by one
			// single parameter gives three nodes.
			result.ParametersType = new List<SParameterNode>();
            for (var i = 0; i <= Func.ParametersType.Count - 1; i++)
                if (Func.ParametersType[i] is FunctionParameterVar)
                {
                    SParameterNode head = new SParameterNode();
                    head.Name = ((FunctionParameterVar)Func.ParametersType[i]).Name;
                    head._Type = ConvertTypeExpressionNode(Func.ParametersType[i].TypeExpr);
                    result.ParametersType.Add(head);
                }
                else
                    if (Func.ParametersType[i] is FunctionParameterList)
                        {
                            FunctionParameterList parList = (FunctionParameterList)Func.ParametersType[i];
                            Type TypeSpec = ConvertTypeExpressionNode(parList.TypeExpr);
                            for (var k = 0; k <= parList.ParList.Count - 1; k++)
                            {
                                SParameterNode sparam = new SParameterNode();
                                sparam.Name = parList.ParList[k];
                                sparam._Type = TypeSpec;
                                result.ParametersType.Add(sparam);
                            }
                        }
			// Recorded in Methods so that CreateSemanticTree and GetSelfFunction reuse this node
			// instead of converting the function again.
			Methods[Func] = result;
			return result;
		}

		/// <summary>
		/// Chooses the overload by the node's runtime type. The casts select the specific native or
		/// .NET overload rather than recursing into this one. Any other function kind throws a
		/// plain Exception.
		/// </summary>
		internal SFunctionNode ConvertFunctionNode(FunctionNode Func)
		{
			if (Func is NativeFunctionNode)
				return ConvertFunctionNode(((NativeFunctionNode)Func));
			else
				if (Func is NetFunctionNode)
					return ConvertFunctionNode(((NetFunctionNode)Func));
				else
					throw new Exception("фигня");
		}

		/// <summary>
		/// Expects a lowercased name. Arguments are converted once, first. Imported functions are
		/// tried first, then this tree's own functions. A candidate matches when the counts are
		/// equal and each parameter type accepts the argument type by IsAssignableFrom, and the
		/// first match wins. Returns null when nothing fits, and the caller reports the error.
		/// </summary>
		internal SCallOwnFunctionNode GetSelfFunction(string Name, List<ExpressionNode> PassedParameters)
		{
            SCallOwnFunctionNode result = new SCallOwnFunctionNode();
            result.PassedParameters = new List<SExprNode>();
            for (var i = 0; i <= PassedParameters.Count - 1; i++)
                result.PassedParameters.Add(ConvertExpressionNode(PassedParameters[i]));
            List<SFunctionNode> e = new List<SFunctionNode>();
			for (var i = 0; i <= OtherMethods.Count - 1; i++)
				if (OtherMethods[i].Name.ToLower() == Name)
					e.Add(OtherMethods[i]);
			for (var i = 0; i <= e.Count - 1; i++)
			{
				Boolean ok;
				if (e[i].ParametersType.Count == result.PassedParameters.Count)
				{
					ok = true;
					for (var k = 0; k <= e[i].ParametersType.Count - 1; k++)
						if (!e[i].ParametersType[k]._Type.IsAssignableFrom(result.PassedParameters[k]._Type))
						{
							ok = false;
							break;
						}
				}
				else
					ok = false;
				
				if (ok)
				{
					result._Function = e[i];
					result._Type = e[i].ReturnType;
					return result;
				}
			}
			
			// This tree's own functions may not be converted yet, so they are matched using their
			// syntax parameter types.
			List<FunctionNode> f = new List<FunctionNode>();
			for (var i = 0; i <= SyntaxTree.Generic_Functions.Count - 1; i++)
				if (SyntaxTree.Generic_Functions[i].Name.ToLower() == Name)
					f.Add(SyntaxTree.Generic_Functions[i]);
			for (var i = 0; i <= f.Count - 1; i++)
			{
				Boolean ok;
				List<TypeExpression> ParTypes = new List<TypeExpression>();
				// Each name in a parameter list counts as its own parameter. A list "a, b" of one
				// type contributes two entries of that type, so the count matches what
				// ConvertFunctionNode produces.
				foreach (FunctionParameter par in f[i].ParametersType)
					for (var n = 0; n < (par is FunctionParameterList ? ((FunctionParameterList)par).ParList.Count : 1); n++)
						ParTypes.Add(par.TypeExpr);
				if (ParTypes.Count == result.PassedParameters.Count)
				{
					ok = true;
					for (var k = 0; k <= ParTypes.Count - 1; k++)
						if (!ConvertTypeExpressionNode(ParTypes[k]).IsAssignableFrom(result.PassedParameters[k]._Type))
						{
							ok = false;
							break;
						}
				}
				else
					ok = false;
				if (ok)
				{
					SFunctionNode func;
					// A function whose body is being converted is already in Methods, so a
					// recursive call resolves to it here instead of starting a second conversion.
					if (Methods.ContainsKey(f[i]))
						func = Methods[f[i]];
					else
					{
						// This conversion runs in the middle of another function's body.
						// ConvertFunctionNode for .NET functions saves and restores Variables,
						// LocalVars and the label lists, so the caller's scope is unchanged when
						// it returns.
						func = ConvertFunctionNode(f[i]);
						SemanticTree.SGeneric_Functions.Add(func);
					}
					result._Function = func;
					result._Type = func.ReturnType;
					return result;
				}
			}
			return null;
		}

        /// <summary>
        /// Builds dotted prefixes one segment at a time, "a", then "a.b", and so on, skipping
        /// prefixes that are namespaces or aliases. The first prefix that names a variable, a
        /// constant, a function or a type decides the meaning, and the remaining segments become
        /// members. For example, "system.console.writeline" skips "system", finds the type for
        /// "system.console", and resolves "writeline" from segment 2.
        /// </summary>
        internal SStmtNode ConvertIdentNode(IdentNode Ident, Boolean ForRead) {
			SStmtNode stmt = null;
			string IdentName = "";
			for (var i = 0; i <= Ident.IdentList.Count - 1; i++)
			{
				if (i == 0)
					IdentName = Ident.IdentList[i];
				else
					IdentName = IdentName + "." + Ident.IdentList[i];
				string ln = IdentName.ToLower();
				
				if (TreeConverter.namespaces.Contains(ln) || usesAliases.ContainsKey(ln))
					continue;
				
				if (Variables.ContainsKey(ln))
				{
					stmt = GetVar(ln, Ident); // ищем среди обьявленных переменных
					// Square brackets index a variable only on the last segment, and only when the
					// variable holds an array. The element type is one level below the array type.
					if (Ident.IdentList.Count - 1 == i && Ident.SquareBracketList.Count > 0 && ((SExprNode)stmt)._Type.IsArray)
					{ // индекс к переменной-массиву
						SArrayElemNode arr = new SArrayElemNode();
						arr.Arr = (SExprNode)stmt;
						arr.Index = new List<SExprNode>();
						foreach (ExpressionNode e in Ident.SquareBracketList)
							arr.Index.Add(ConvertExpressionNode(e));
						arr._Type = arr.Arr._Type.GetElementType();
						stmt = arr;
					}
				}
				else if (Consts.ContainsKey(ln))
					stmt = Consts[ln];
				else if (SelfFunctionExist(ln)) // ищем в функциях данного туда
				{
					// The function found is called, and when later segments follow, they are
					// resolved against its return type below.
					if (Ident.IdentList.Count - 1 == (i)) // если это последний идентификатор
						stmt = GetSelfFunction(ln, Ident.BracketList);
					else // если нет, то поищем функции, которые не принимают никаких параметров
						stmt = GetSelfFunction(ln, new List<ExpressionNode>());
					if (stmt == null)
						throw new SemanticException("не найдено подходящей процедуры " + IdentName, Ident);
				}
				else
				{
					// A type consumes the rest of the identifier. ConvertSubIdentNode handles the
					// remaining segments and any chained SubIdentNode, so the loop stops here.
					Type t = GetType(ln);
					if (t != null)
					{
						stmt = ConvertSubIdentNode(t, Ident, i + 1, ForRead);
                        break;
					}
					else if (i < Ident.IdentList.Count - 1 && TreeConverter.namespaces.Exists(n => n.StartsWith(ln + "."))) // начало имени пространства имён
						continue;
				}
				// Reached when a prefix is neither a known name nor the start of a namespace.
				if (stmt == null)
					throw new SemanticException("Неизвестный идентификатор " + ln, Ident);
				
                if ((Ident.IdentList.Count - 1 > (i) || Ident.SubIdentNode != null) && stmt is SExprNode)
                { // член после точки или после скобок последнего идентификатора
                    SExprNode s = ((SExprNode)(stmt));
                    stmt = new SDotNode();
                    ((SDotNode)(stmt)).FirstStmt = s;
                    ((SDotNode)(stmt)).SecondStmt = Ident.IdentList.Count - 1 > (i) ? ConvertSubIdentNode(s._Type, Ident, i + 1, ForRead) : ConvertSubIdentNode(s._Type, Ident.SubIdentNode, 0, ForRead);
                    if (((SDotNode)(stmt)).SecondStmt is SExprNode)
                        ((SDotNode)(stmt))._Type = ((SExprNode)(((SDotNode)(stmt)).SecondStmt))._Type;
                    break;
                }
            }
			return stmt;
		}

        /// <summary>
        /// Gives each expression kind its semantic node and static type, then copies the source
        /// location onto the node. A kind that matches no branch leaves the result null.
        /// </summary>
        internal SExprNode ConvertExpressionNode(ExpressionNode Expr) {
            SExprNode result = null;
            if (Expr is StringLiteral) {
                SStringLiteral sl = new SStringLiteral();
                sl._Type = typeof(string);
                sl.Value = ((StringLiteral)Expr).Value;
                result = sl;
            }
            else if (Expr is NewNode) {
                // The type is converted first. For an array it already includes the array level,
                // so the element type is converted separately for OfType.
                NewNode NewExpr = (NewNode)Expr;
                Type _Type = ConvertTypeExpressionNode(NewExpr.TypeExpr);
                if (NewExpr.TypeExpr is TypeExprArray) {
                    // Создание массива
                    SNewArrayNode newArr = new SNewArrayNode();
                    // A length is set only when the array type carries a size expression.
                    if (NewExpr.TypeExpr is TypeExprArrayWithIndex)
                        newArr.Length = ConvertExpressionNode(((TypeExprArrayWithIndex)(NewExpr.TypeExpr)).IndexExpr);
                    newArr.OfType = ConvertTypeExpressionNode(((TypeExprArray)(NewExpr.TypeExpr)).OfType);
                    newArr._Type = _Type;
                    result = newArr;
                }
                else {
                    // Создание объекта
                    SNewObjNode newObj = new SNewObjNode();
                    newObj.PassedParameters = new List<SExprNode>();
                    Type[] TypeExprList = new Type[NewExpr.Parameters.Count];
                    for (var i = 0; i <= NewExpr.Parameters.Count - 1; i++) {
                        SExprNode p = ConvertExpressionNode(NewExpr.Parameters[i]);
                        newObj.PassedParameters.Add(p);
                        TypeExprList[i] = p._Type;
                    }
                    newObj._Type = _Type;
                    // The constructor is found by reflection from the argument types. When none
                    // fits, a SemanticException names the type.
                    newObj.ConstInfo = _Type.GetConstructor(TypeExprList);
                    if (newObj.ConstInfo == null)
                        throw new SemanticException("не найден конструктор для " + _Type.ToString(), NewExpr);
                    result = newObj;
                }
            }
            else if (Expr is ConstantNullNodeExpr) {
                // nil is typed as Object. Because of that, ParametersMatch and GetSelfFunction
                // accept it only where the parameter type is object.
                result = new SCostantNullNode();
                result._Type = typeof(Object);
            }
            else if (Expr is IntegerLiteral) {
                SIntegerLiteral Literal = new SIntegerLiteral();
                Literal._Type = typeof(int);
                Literal.Value = ((IntegerLiteral)Expr).Value;
                result = Literal;
            }
            else if (Expr is RealLiteral) {
                SRealLiteral Literal = new SRealLiteral();
                Literal._Type = typeof(double);
                Literal.Value = ((RealLiteral)Expr).Value;
                result = Literal;
            }
            else if (Expr is BooleanLiteral) {
                SBooleanLiteral Literal = new SBooleanLiteral();
                Literal._Type = typeof(bool);
                Literal.Value = ((BooleanLiteral)Expr).Value;
                result = Literal;
            }
            else if (Expr is CharLiteral) {
                SCharLiteral Literal = new SCharLiteral();
                Literal._Type = typeof(char);
                Literal.Value = ((CharLiteral)Expr).Value;
                result = Literal;
            }
            else if (Expr is TypeOfNode) {
                STypeOfNode TypeOfExpr = new STypeOfNode();
                TypeOfExpr.TypeExpr = ConvertTypeExpressionNode(((TypeOfNode)Expr).TypeExpr);
                TypeOfExpr._Type = typeof(Type);
                result = TypeOfExpr;
            }
            else if (Expr is SizeOfNode) {
                // A size known to CommonUnit.TypeSizes is folded into an integer literal. For any
                // other type the SSizeOfNode is kept, also typed int.
                SSizeOfNode SizeOfExpr = new SSizeOfNode();
                SizeOfExpr.TypeExpr = ConvertTypeExpressionNode(((SizeOfNode)Expr).TypeExpr);
                if (CommonUnit.CommonUnit.TypeSizes.ContainsKey(SizeOfExpr.TypeExpr)) {
                    SIntegerLiteral SizeExpr = new SIntegerLiteral();
                    SizeExpr._Type = typeof(int);
                    SizeExpr.Value = CommonUnit.CommonUnit.TypeSizes[SizeOfExpr.TypeExpr];
                    result = SizeExpr;
                }
                else {
                    SizeOfExpr._Type = typeof(int);
                    result = SizeOfExpr;
                }
            }
            else if (Expr is ExprDot) {
                // The left-hand expression's type decides the member lookup, and the member chain
                // is always resolved for reading.
                SDotNode NewExpr = new SDotNode();
                NewExpr.FirstStmt = ConvertExpressionNode(((ExprDot)Expr).Expr);
                NewExpr.SecondStmt = ConvertSubIdentNode(NewExpr.FirstStmt._Type, ((ExprDot)Expr).SubIdent, 0, true);
                NewExpr._Type = ((SExprNode)(NewExpr.SecondStmt))._Type;
                result = NewExpr;
            }
            else if (Expr is IdentNodeExpr) {
                // An identifier used as a value must resolve to an expression. A call to a
                // procedure that returns no value is rejected here.
                SStmtNode stmt = ConvertIdentNode(((IdentNodeExpr)Expr).Ident, true);
                if (stmt is SExprNode) {
                    result = ((SExprNode)(stmt));
                }
                else
                    throw new SemanticException("не возвращает значение " + ((IdentNodeExpr)Expr).Ident, stmt);
            }
            else if (Expr is ExpressionsNode)
            {
                List<SExprNode> Operands = new List<SExprNode>();
                // Operands are converted left to right, only for the four operation kinds. Any
                // other ExpressionsNode must wrap exactly one node.
                if (Expr is BinaryOperation || Expr is IntegerOperation || Expr is CompareOperation || Expr is LogicalOperation)
                {
                    Operands = new List<SExprNode>();
                    for (var i = 0; i <= ((ExpressionsNode)Expr).Nodes.Count - 1; i++)
                        Operands.Add(ConvertExpressionNode(((ExpressionsNode)Expr).Nodes[i]));
                }
                if (Expr is BinaryOperation)
                {
                    if (Expr is AddBinaryOperation)
                    {
                        // Typing rules for addition: with a string on either side the result is a
                        // string. Unary minus keeps its operand's type. Otherwise double with int
                        // or double gives double, int with double gives double, and int with int
                        // gives int; any other pair throws. For example, 1 + 2.5 is typed double.
                        SAddBinaryOperation addop = new SAddBinaryOperation();
                        addop.Operands = Operands;
                        addop.Action = ((AddBinaryOperation)Expr).Action;
                        if (addop.Action == AddBinaryOperations.Addition && (addop.Operands[0]._Type == typeof(string) || addop.Operands[1]._Type == typeof(string)))
                            addop._Type = typeof(string);
                        else
                        if (addop.Action == AddBinaryOperations.Subtraction && addop.Operands.Count == 1)
                            addop._Type = addop.Operands[0]._Type;
                        else
                        if (addop.Operands[0]._Type == typeof(double))
                            if (addop.Operands[1]._Type == typeof(int) || addop.Operands[1]._Type == typeof(double))
                                addop._Type = typeof(double);
                            else
                                throw new SemanticException("ошибкин", Expr);

                        else
                        if (addop.Operands[0]._Type == typeof(int))
                            if (addop.Operands[1]._Type == typeof(double))
                                addop._Type = typeof(double);
                            else
                            if (addop.Operands[1]._Type == typeof(int))
                                addop._Type = typeof(int);
                            else
                                throw new SemanticException("ошибкин", Expr);
                        else
                            throw new SemanticException("ошибкин", Expr);
                        result = addop;
                    }
                    else
                   if (Expr is MulBinaryOperation)
                    {
                        // Like addition, except that division of two ints is typed double. For
                        // example, 7 divided by 2 is double, while 7 times 2 stays int.
                        SMulBinaryOperation mulop = new SMulBinaryOperation();
                        mulop.Operands = Operands;
                        mulop.Action = ((MulBinaryOperation)Expr).Action;
                        if (mulop.Operands[0]._Type == typeof(double))
                            if (mulop.Operands[1]._Type == typeof(int) || mulop.Operands[1]._Type == typeof(double))
                                    mulop._Type = typeof(double);
                                else
                                    throw new SemanticException("ошибкин", Expr);
                        else
                        if (mulop.Operands[0]._Type == typeof(int))
                            if (mulop.Operands[1]._Type == typeof(double))
                                mulop._Type = typeof(double);
                            else
                            if (mulop.Operands[1]._Type == typeof(int))
                                if (mulop.Action == MulBinaryOperations.Division)
                                    mulop._Type = typeof(double);
                                else
                                    mulop._Type = typeof(int);
                            else
                                throw new SemanticException("ошибкин", Expr);
                        else
                            throw new SemanticException("ошибкин", Expr);
                        result = mulop;
                    }
                    else
                        throw new SemanticException("ошибка", Expr);
                }
                else
                if (Expr is IntegerOperation)
                {
                    // Typed int without checking the operand types.
                    SIntegerOperation intop = new SIntegerOperation();
                    intop.Operands = Operands;
                    intop.Action = ((IntegerOperation)Expr).Action;
                    intop._Type = typeof(int);
                    result = intop;
                }
                else
                if (Expr is CompareOperation)
                {
                    // Comparisons are always typed bool. The operand types are not checked here.
                    SCompareOperation compop = new SCompareOperation();
                    compop.Operands = Operands;
                    compop.Action = ((CompareOperation)Expr).Action;
                    compop._Type = typeof(bool);
                    result = compop;
                }
                else
                if (Expr is LogicalOperation)
                {
                    SLogicalOperation logicop = new SLogicalOperation();
                    logicop.Operands = Operands;
                    logicop.Action = ((LogicalOperation)Expr).Action;
                    logicop._Type = typeof(bool);
                    result = logicop;
                }
                else
                {
                    // A single wrapped node passes through unchanged, as for a parenthesised
                    // expression.
                    if (((ExpressionsNode)Expr).Nodes.Count == 1)
                    {
                        result = ConvertExpressionNode(((ExpressionsNode)Expr).Nodes[0]);
                    }
                    else
                        throw new SemanticException("Ошибка конвертации деревьев ", Expr);
                }
            }
            if (result != null)
            {
                // The location of the syntax node is copied to every converted result, including
                // nodes folded from constants.
                result.LocCopyFrom(Expr);
            }
            return result;
        }

        /// <summary>
        /// Requires exact type equality, not assignability, so an int expression passes only where
        /// int is expected. The for loop relies on this for its bounds.
        /// </summary>
        internal SExprNode ConvertExpressionNode(ExpressionNode Expr, Type ExpectedType)
		{
			SExprNode result = ConvertExpressionNode(Expr);
			if (!(result._Type == ExpectedType))
				throw new SemanticException(PABCSystem.PABCSystem.Format("ожидался тип {0}, а встречен {1}", ExpectedType.ToString(), result._Type), result);
			return result;
		}

		/// <summary>
		/// Lowercases the name and removes it from both Variables and the current block's list,
		/// ending its scope before the enclosing block closes.
		/// </summary>
		internal void DelVarFromList(string Name)
		{
			Name = Name.ToLower();
			Variables.Remove(Name);
            LocalVars.Remove(Name);
		}

        /// <summary>
        /// A null statement, such as an absent else branch, yields null. Otherwise the runtime node
        /// type picks the branch, and the location is copied at the end.
        /// </summary>
        internal SStmtNode ConvertStatementNode(StatementNode Stmt)
        {
            SStmtNode result;
            if (Stmt == null)
            {
                result = null;
                return result; 
            }
            if (Stmt is StatementsNode)
            {
                result = new SStmtListNode();
                ((SStmtListNode)(result)).StmtList = new List<SStmtNode>();
                // Opens a block scope. Declarations inside register in the new LocalVars and are
                // removed from Variables when the block ends, so a later sibling block may declare
                // the same name again. A nested block cannot reuse a visible outer name, because
                // Variables still holds it.
                List<string> savedLocalVars = LocalVars;
                LocalVars = new List<string>();
                for (var k = 0; k <= ((StatementsNode)Stmt).Statements.Count - 1; k++)
                    ((SStmtListNode)(result)).StmtList.Add(ConvertStatementNode(((StatementsNode)Stmt).Statements[k]));
                for (var k = 0; k <= LocalVars.Count - 1; k++)
                    Variables.Remove(LocalVars[k]);
                LocalVars = savedLocalVars;
            }
            else
                if (Stmt is ExitNode)
                    result = new SExitNode();
                else if (Stmt is BreakNode)
                    result = new SBreakNode();
                else if (Stmt is ContinueNode)
                    result = new SContinueNode();
                else
                    if (Stmt is ReturnNode)
                        {
                            result = new SReturnNode();
                            ((SReturnNode)(result)).Expr = ConvertExpressionNode(((ReturnNode)Stmt).Expr);
                        }
                    else
                        if (Stmt is PrintNode)
                            {
                                result = new SPrintNode();
                                ((SPrintNode)(result)).Expr = ConvertExpressionNode(((PrintNode)Stmt).Expr);
                            }
                        else
                            if (Stmt is RaiseNode)
                                {
                                    result = new SRaiseNode();
                                    ((SRaiseNode)(result)).Expr = ConvertExpressionNode(((RaiseNode)Stmt).Expr);
                                    // The raised value's type must be Exception or derive from it.
                                    if (!typeof(Exception).IsAssignableFrom(((SRaiseNode)(result)).Expr._Type))
                                        throw new SemanticException("Тип исключения должен быть System.Exception или его потомком", ((RaiseNode)Stmt).Expr);
                                }
                            else
                                if (Stmt is AssignNode)
                                {
                                    AssignNode assgnmnt = (AssignNode)Stmt;
                                    // The target is resolved for writing before the value is
                                    // converted, and its node kind picks the assignment node. A
                                    // dotted target is accepted only if its second part is a
                                    // variable, property or array element. A constant or a method
                                    // call as the target raises the not-found error.
                                    SStmtNode id = ConvertIdentNode(assgnmnt.Ident, false);
                                    if (id is SVariableNode)
                                    {
                                        result = new SVarAssignNode();
                                        ((SVarAssignNode)(result)).Expr = ConvertExpressionNode(assgnmnt.Expr);
                                        ((SVarAssignNode)(result)).Variable = ((SVariableNode)(id));
                                    }
                                    else
                                        if (id is SPropertyNode)
                                        {
                                            result = new SPropertyAssignNode();
                                            ((SPropertyAssignNode)(result)).Expr = ConvertExpressionNode(assgnmnt.Expr);
                                            ((SPropertyAssignNode)(result)).Prop = ((SPropertyNode)(id));
                                        }
                                        else
                                            if (id is SArrayElemNode)
                                                {
                                                    result = new SArrayAssignNode();
                                                    ((SArrayAssignNode)(result)).Expr = ConvertExpressionNode(assgnmnt.Expr);
                                                    ((SArrayAssignNode)(result)).Arr= ((SArrayElemNode)(id));
                                                }
                                            else
                                                if (id is SDotNode && (((SDotNode)(id)).SecondStmt is SVariableNode || ((SDotNode)(id)).SecondStmt is SPropertyNode || ((SDotNode)(id)).SecondStmt is SArrayElemNode))
                                                    {
                                                        result = new SDotAssignNode();
                                                        ((SDotAssignNode)(result)).Expr = ConvertExpressionNode(assgnmnt.Expr);
                                                        ((SDotAssignNode)(result)).DotNode = ((SDotNode)(id));
                                                    }
                                    else
                                        throw new SemanticException("не найдена переменная", assgnmnt);
                                }
                            else
                                if (Stmt is TypeDeclareNode)
                                {
                                    TypeDeclareNode dec = (TypeDeclareNode)Stmt;
                                    // With one name, a single declaration node is produced. With
                                    // several names, each gets its own node, and the type
                                    // expression is converted once per name.
                                    if (dec.VarList.Count == 1)
                                    {
                                        SDeclareNode tdn = new SDeclareNode();
                                        tdn.Name = dec.VarList[0];
                                        tdn._Type = ConvertTypeExpressionNode(dec.Expr);
                                        VarToList(tdn.Name, tdn);
                                        result = tdn;
                                    }
                                    else
                                    {
                                        SVarListNode res = new SVarListNode();
                                        res.VarList = new List<SVariableNode>();
                                        for (var i = 0; i <= dec.VarList.Count - 1; i++)
                                        {
                                            SDeclareNode tdn = new SDeclareNode();
                                            tdn.Name = dec.VarList[i];
                                            tdn._Type = ConvertTypeExpressionNode(dec.Expr);
                                            VarToList(tdn.Name, tdn);
                                            res.VarList.Add(tdn);
                                        }
                                        result = res;
                                    }
                                }
                            else
                                if (Stmt is ExprDeclareNode)
                                {
                                    // The initializer is converted before the name is registered,
                                    // so it cannot refer to the variable being declared. With
                                    // several names, the initializer is converted again for each
                                    // name, giving separate expression nodes.
                                    ExprDeclareNode dec = (ExprDeclareNode)Stmt;
                                    if (dec.VarList.Count == 1) {
                                        SDeclareAndAssignNode andn = new SDeclareAndAssignNode();
                                        andn.Name = dec.VarList[0];
                                        andn.Expr = ConvertExpressionNode(dec.Expr);
                                        andn._Type = andn.Expr._Type;
                                        VarToList(andn.Name, andn);
                                        result = andn;
                                    }
                                    else {
                                        SVarListNode res = new SVarListNode();
                                        res.VarList = new List<SVariableNode>();
                                        for (var i = 0; i <= dec.VarList.Count - 1; i++) {
                                            SDeclareAndAssignNode andn = new SDeclareAndAssignNode();
                                            andn.Name = dec.VarList[i];
                                            andn.Expr = ConvertExpressionNode(dec.Expr);
                                            andn._Type = andn.Expr._Type;
                                            VarToList(andn.Name, andn);
                                            res.VarList.Add(andn);
                                        }
                                        result = res;
                                    }
                                }
                            else
                                if (Stmt is IfNode)
                                    {
                                        // The condition is converted without a type check, and
                                        // each branch is converted as its own statement.
                                        IfNode ifExpr = (IfNode)Stmt;
                                        SIfNode sifn = new SIfNode();
                                        sifn.Condition = ConvertExpressionNode(ifExpr.Condition);
                                        sifn.ThenBody = ConvertStatementNode(ifExpr.ThenBody);
                                        sifn.ElseBody = ConvertStatementNode(ifExpr.ElseBody);
                                        result = sifn;
                                    }
                                else
                                    if (Stmt is LabelNode)
                                        {
                                            // Label names are not lowercased. If a goto came
                                            // first, the existing node is reused and marked as
                                            // defined. A second definition of the same name reuses
                                            // the same node and raises no error.
                                            LabelNode label = (LabelNode)Stmt;
                                            SLabelDefNode ldn = new SLabelDefNode();
                                            if (!LabelsName.Contains(label.Name))
                                            {
                                                SLabelNode sln = new SLabelNode();
                                                sln.Name = label.Name;
                                                sln.HasLabelDefNode = true;
                                                sln.HasGotoNode = false;
                                                ldn.LabelNode = sln;
                                                LabelsName.Add(sln.Name);
                                                Labels.Add(sln);
                                            }
                                            else
                                            {
                                                ldn.LabelNode = Labels[LabelsName.IndexOf(label.Name)];
                                                ldn.LabelNode.HasLabelDefNode = true;
                                            }
                                            ldn.Body = ConvertStatementNode(label.Body);
                                            result = ldn;
                                        }
                                    else
                                        if (Stmt is GotoNode)
                                            {
                                                // A goto to a label not seen yet creates an
                                                // undefined node. ConvertFunctionNode raises an
                                                // error at the end of the body if no definition
                                                // marked it.
                                                GotoNode gotoN = (GotoNode)Stmt;
                                                SGotoNode sgn = new SGotoNode();
                                                if (!LabelsName.Contains(gotoN.Name))
                                                {
                                                    SLabelNode sln = new SLabelNode();
                                                    sln.Name = gotoN.Name;
                                                    sln.HasLabelDefNode = false;
                                                    sln.HasGotoNode = true;
                                                    sgn.LabelNode = sln;
                                                    LabelsName.Add(sln.Name);
                                                    Labels.Add(sln);
                                                }
                                                else
                                                {
                                                    sgn.LabelNode = Labels[LabelsName.IndexOf(gotoN.Name)];
                                                    sgn.LabelNode.HasGotoNode = true;
                                                }
                                                result = sgn;
                                            }
                                        else
                                            if (Stmt is ForNode)
                                                {
                                                    // Lowers the loop into init, body, increment and
                                                    // condition. For example, a counter from 1 to 3
                                                    // becomes i = 1, the test i <= 3, and i = i + 1. A
                                                    // downward loop uses >= and subtraction. Both bounds
                                                    // must be exactly int.
                                                    ForNode fr = (ForNode)Stmt;
                                                    SForNode forn = new SForNode();
                                                    string ln = "";
                                                    if (fr.DeclareCounter)
                                                    {
                                                        SDeclareAndAssignNode decl = new SDeclareAndAssignNode();
                                                        decl.Name = fr.CounterName;
                                                        // The declared counter is registered before the
                                                        // body, so the body and the increment and condition
                                                        // built below can use it.
                                                        decl.Expr = ConvertExpressionNode(fr.FromExpression, typeof(int));
                                                        decl._Type = decl.Expr._Type;
                                                        ln = decl.Name;
                                                        VarToList(decl.Name, decl);
                                                        forn.InitStmt = decl;
                                                    }
                                                    else
                                                    {
                                                        SVarAssignNode asgn = new SVarAssignNode();
                                                        asgn.Expr = ConvertExpressionNode(fr.FromExpression, typeof(int));
                                                        // A counter that the loop does not declare must
                                                        // already be in scope.
                                                        asgn.Variable = GetVar(fr.CounterName, fr);
                                                        forn.InitStmt = asgn;
                                                    }
                                                    // The body is converted before the increment and
                                                    // condition are built. Those lookups call GetVar, so
                                                    // the counter must still be registered at this
                                                    // point.
                                                    forn.Body = ConvertStatementNode(fr.Body);
                                                    SAddBinaryOperation cmbop = new SAddBinaryOperation();
                                                    cmbop._Type = typeof(int);
                                                    cmbop.Operands = new List<SExprNode>();
                                                    cmbop.Operands.Add(GetVar(fr.CounterName, fr));
                                                    SIntegerLiteral lit = new SIntegerLiteral();
                                                    lit.Value = 1;
                                                    lit._Type = typeof(int);
                                                    cmbop.Operands.Add(lit);
                                                    if (fr.DownTo)
                                                        cmbop.Action = AddBinaryOperations.Subtraction;
                                                    else
                                                        cmbop.Action = AddBinaryOperations.Addition;
                                                    SVarAssignNode increment = new SVarAssignNode();
                                                    increment.Expr = cmbop;
                                                    increment.Variable = GetVar(fr.CounterName, fr);
                                                    forn.IncStmt = increment;
                                                    SCompareOperation cmpop = new SCompareOperation();
                                                    cmpop.Operands = new List<SExprNode>();
                                                    cmpop.Operands.Add(GetVar(fr.CounterName, fr));
                                                    cmpop.Operands.Add(ConvertExpressionNode(fr.ToExpression, typeof(int)));
                                                    cmpop._Type = typeof(bool);
                                                    if (fr.DownTo)
                                                        cmpop.Action = CompareOperations.GreaterThanOrEqual;
                                                    else
                                                        cmpop.Action = CompareOperations.LessThanOrEqual;
                                                    forn.WhileExpr = cmpop;
                                                    // ln carries the counter name only when the loop
                                                    // declared it, so only a loop-declared counter
                                                    // leaves scope here.
                                                    DelVarFromList(ln);
                                                    result = forn;
                                                }
                                            else
                                                if (Stmt is RepeatNode)
                                                    {
                                                        // The body is converted before the condition, so
                                                        // locals of a body block have already left scope and
                                                        // the condition cannot use them.
                                                        RepeatNode repN = (RepeatNode)Stmt;
                                                        SRepeatNode srn = new SRepeatNode();
                                                        srn.Body = ConvertStatementNode(repN.Body);
                                                        srn.Condition = ConvertExpressionNode(repN.Condition);
                                                        result = srn;
                                                    }
                                                else
                                                    if (Stmt is WhileNode)
                                                        {
                                                            // The body is converted before the condition. Block
                                                            // locals of the body are gone by then, as in repeat.
                                                            WhileNode whN = (WhileNode)Stmt;
                                                            SWhileNode swn = new SWhileNode();
                                                            swn.Body = ConvertStatementNode(whN.Body);
                                                            swn.Condition = ConvertExpressionNode(whN.Condition);
                                                            result = swn;
                                                        }
                                                    else
                                                        if (Stmt is TryNode)
                                                            {
                                                                // Each handler's exception variable is registered
                                                                // only while its body is converted, then removed. A
                                                                // null filter list is treated as empty, and a null
                                                                // finally part becomes null.
                                                                TryNode tryn = (TryNode)Stmt;
                                                                STryNode stryn = new STryNode();
                                                                stryn.TryStatements = ConvertStatementNode(tryn.TryStatements);
                                                                stryn.ExceptionFilters = new List<SExceptionFilterNode>();
                                                                foreach (ExceptionFilterNode exFL in tryn.ExceptionFilters ?? new List<ExceptionFilterNode>())
                                                                {
                                                                    SExceptionFilterNode sfwn = new SExceptionFilterNode();
                                                                    sfwn.ExceptionType = ConvertTypeExpressionNode(exFL.ExceptionType);
                                                                    SVariableNode var = new SVariableNode();
                                                                    var._Type = sfwn.ExceptionType;
                                                                    var.Name = exFL.ExceptionVarName;
                                                                    sfwn.ExceptionVar = var;
                                                                    VarToList(sfwn.ExceptionVar.Name, var);
                                                                    sfwn.Body = ConvertStatementNode(exFL.Body);
                                                                    DelVarFromList(sfwn.ExceptionVar.Name);
                                                                    stryn.ExceptionFilters.Add(sfwn);
                                                                }
                                                                stryn.FinallyStatements = ConvertStatementNode(tryn.FinallyStatements);
                                                                result = stryn;
                                                            }
                                                        else
                                                            if (Stmt is IdentNodeStmt)
                                                                result = ConvertIdentNode(((IdentNodeStmt)Stmt).Ident,true);
                                                            else
                                                                throw new SemanticException("Не знаю как сгенерировать " + Stmt.GetType().ToString(), Stmt);
            if (result != null) result.LocCopyFrom(Stmt);
            return result;
        }

        /// <summary>
        /// Converts a function with a body. The label lists, LocalVars and Variables are saved, and
        /// the function scope starts with globals only. Parameters and, for functions, "result" are
        /// then registered. The node goes into Methods before the body so recursive calls resolve.
        /// Afterwards scope is restored and any label that a goto used but nothing defined raises
        /// an error.
        /// </summary>
        internal SNetFunctionNode ConvertFunctionNode(NetFunctionNode Func)
        {
            SNetFunctionNode result = new SNetFunctionNode();
            result.Name = Func.Name;
            if (Func.IsFunction)
                result.ReturnType = ConvertTypeExpressionNode(Func.ReturnType);
            else
                result.ReturnType = typeof(void);
            result.ParametersType = new List<SParameterNode>();
            List<string> savedLabelsName = LabelsName;
            List<SLabelNode> savedLabels = Labels;
            LabelsName = new List<string>();
            Labels = new List<SLabelNode>();
            List<string> savedLocalVars = LocalVars;
            LocalVars = new List<string>();
            // функция видит только глобальные имена, а не локальные имена вызывающей
            Dictionary<string, SVariableNode> savedVariables = Variables;
            Variables = new Dictionary<string, SVariableNode>();
            // Keeps only SGlobalVarNode entries, meaning own and imported globals. Constants live
            // in Consts and remain visible without copying.
            foreach (KeyValuePair<string, SVariableNode> kvp in savedVariables)
                if (kvp.Value is SGlobalVarNode)
                    Variables.Add(kvp.Key, kvp.Value);
            for (var z = 0; z <= Func.ParametersType.Count - 1; z++)
            {
                if (Func.ParametersType[z] is FunctionParameterVar) // если это переменная
                {
                    SParameterNode param = new SParameterNode();
                    param.Name = ((FunctionParameterVar)Func.ParametersType[z]).Name;
                    param._Type = ConvertTypeExpressionNode(Func.ParametersType[z].TypeExpr);
                    result.ParametersType.Add(param);
                    // Globals are already in scope, so a parameter sharing a name with a global,
                    // or with another parameter, makes VarToList throw.
                    VarToList(param.Name, param);
                }
                else
                    if (Func.ParametersType[z] is FunctionParameterList)
                        {
                            FunctionParameterList parList = (FunctionParameterList)Func.ParametersType[z];
                            Type tSpec = ConvertTypeExpressionNode(parList.TypeExpr);
                            for (var i = 0; i <= parList.ParList.Count - 1; i++)
                            {
                                SParameterNode varN = new SParameterNode();
                                varN.Name = parList.ParList[i];
                                varN._Type = tSpec;
                                result.ParametersType.Add(varN);
                                VarToList(varN.Name, varN);
                            }
                        }
            }
            // The return value is exposed as an ordinary variable named "result" with the return
            // type. A parameter named result would collide with it and throw.
            if (Func.IsFunction && result.ReturnType != typeof(void))
            {
                SVariableNode var = new SVariableNode();
                var._Type = result.ReturnType;
                var.Name = "result";
                VarToList("result", var);
            }
            // Registered before the body so that a recursive call found by GetSelfFunction reuses
            // this node.
            Methods[Func] = result;
            result.Body = ConvertStatementNode(Func.Body);
            LocalVars = savedLocalVars;
            Variables = savedVariables;
            // Runs after scope is restored and before the label lists are restored, so it checks
            // this function's labels.
            for (var i = 0; i <= LabelsName.Count - 1; i++)
                if (!Labels[i].HasLabelDefNode)
                    throw new               SemanticException(String.Format("Label {0} нигде не обьявлен, чтобы на него ссылаться", LabelsName[i]), Labels[i]);
            LabelsName = savedLabelsName;
            Labels = savedLabels;
            return result;
        }

        /// <summary>
        /// Wraps the program's main block as a procedure named Main with one parameter, args, whose
        /// type is an array of "system.string". GetType resolves that name to System.String from
        /// mscorlib, and it goes through ConvertFunctionNode like any other function.
        /// </summary>
        internal SFunctionNode CreateMainFunctionNode()
        {
            // создания главной функции
            NetFunctionNode MainFunc = new NetFunctionNode();
            MainFunc.IsFunction = false;
            MainFunc.Name = "Main";
            MainFunc.Body = SyntaxTree.MainFunction;
            MainFunc.ParametersType = new List<FunctionParameter>();
            ASyntaxTree.FunctionParameterVar par = new ASyntaxTree.FunctionParameterVar();
            par.Name = "args";
            ASyntaxTree.TypeExprArray arr = new ASyntaxTree.TypeExprArray();
            ASyntaxTree.TypeExpressionRef vv = new ASyntaxTree.TypeExpressionRef();
            vv.TypeName = "system.string";
            arr.OfType = vv;
            par.TypeExpr = arr;
            MainFunc.ParametersType.Add(par);
            return ConvertFunctionNode(MainFunc);
        }

        /// <summary>
        /// Finds an assembly file, loads it, and registers it in the shared registries for the
        /// converter that asked.
        /// </summary>
        public class AssemblyLoader
        {
            public GConverter Converter;
            public string Name;
            public Location Loc;

            /// <summary>
            /// Searches the entry assembly's directory, then the current directory, then the
            /// directory of the requesting source file, then the runtime library directory; the
            /// first existing file wins. An assembly already registered, matched by full path or by
            /// assembly full name, returns without registering again. A file missing from all four
            /// raises a SemanticException at Loc.
            /// </summary>
            public static void LoadAssembly(GConverter converter, string Name, Location Loc)
            {
                AssemblyLoader loader = new AssemblyLoader();
                loader.Name = Name;
                loader.Loc = Loc;
                List<string> Paths = new List<string>();
                // Start time for the elapsed milliseconds shown in the progress message.
                int MStart = PABCSystem.PABCSystem.Milliseconds();
                Paths.Add(Path.GetDirectoryName(Path.GetFullPath(Assembly.GetEntryAssembly().ManifestModule.FullyQualifiedName)));
                Paths.Add(Environment.CurrentDirectory);
                Paths.Add(Path.GetDirectoryName(loader.Loc.FileName));
                Paths.Add(converter.GetStandartAssemblyPath());
                string file = "";
                foreach (string assPath in Paths)
                {
                    file = Path.Combine(assPath, loader.Name);
                    if (File.Exists(file))
                    {
                        foreach (Assembly assemb in TreeConverter.Assemblies)
                        {
                            // The path check runs before the file is read. The check after loading
                            // compares assembly full names, which catches the same assembly
                            // reached through another path.
                            if (assemb.ManifestModule.FullyQualifiedName == Path.GetFullPath(file))
                                return;
                        }
                        Assembly MemberAss = AssemblyFileLoader.SafelyAssemblyLoad(converter, loader, Path.Combine(assPath, loader.Name));
                        foreach (Assembly assemb in TreeConverter.Assemblies)
                        {
                            if (assemb.FullName == MemberAss.FullName)
                                return;
                        }
                        if (!TreeConverter.Assemblies.Contains(MemberAss))
                        {
                            TreeConverter.Assemblies.Add(MemberAss);
                            converter.InitNamespaces(MemberAss);
                            // Reports the manifest module name and the milliseconds since MStart.
                            // Only the first-time registration path prints the message.
                            CommonUnit.CommonUnit.OutputProc(new CommonUnit.MessageInfo(String.Format("Чтение {0}...", MemberAss.ManifestModule.Name) + 
                                String.Format(" выполнено за {1} мс", MemberAss.ManifestModule.Name, PABCSystem.PABCSystem.Milliseconds() - MStart)));
                        }
                        return;
                    }
                }
                throw new SemanticException(String.Format("Не найдена сборка {0}", loader.Name), loader.Loc);
            }

            public class AssemblyFileLoader
            {
                /// <summary>
                /// Reads the whole file into memory in one Read call, closes the stream, and loads
                /// the assembly from the byte array rather than from the path. It then drops the
                /// buffer and forces a collection. The length is cast to Int32.
                /// </summary>
                public static Assembly SafelyAssemblyLoad(GConverter converter, AssemblyLoader loader, String path)
                {
                    Assembly Result;
                    FileStream FS = File.OpenRead(path);
                    Byte[] BFile = new Byte[((Int32)(FS.Length))];
                    FS.Read(BFile, 0, (int)FS.Length);
                    FS.Close();
                    Result = Assembly.Load(BFile);
                    BFile = null;
                    GC.Collect();
                    return Result;
                }
            }
        }

    }
}

    #endregion
