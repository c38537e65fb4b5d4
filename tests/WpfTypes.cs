/*
 * Mono has no PresentationFramework or PresentationCore. Mono can't load the program's classes
 * that name WPF types (AppManager, the windows, pages and converters, which Entity Framework's type
 * scan and the settings class meet too) without them. This supplies assemblies of those two names,
 * built in memory when the runtime asks for them, holding empty types of the names the program uses
 * and the members of their enums (taken from the .NET Framework reference assemblies, read
 * reflection-only, whose folder the tests' build names). Under Mono only; Install is called by a
 * test class's static constructor, the work is done once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;

internal static class WpfTypes
{
    /// <summary>
    /// These names serve IsWpf and also name the dynamic assemblies that are built.
    /// </summary>
    static readonly string[] Names = { "PresentationFramework", "PresentationCore" };
    /// <summary>
    /// Builders are keyed by full type name, so a type reached by several paths is defined only
    /// once.
    /// </summary>
    static readonly Dictionary<string, TypeBuilder> _builders = new Dictionary<string, TypeBuilder>();
    static readonly Dictionary<string, ModuleBuilder> _modules = new Dictionary<string, ModuleBuilder>();
    static readonly Dictionary<string, Assembly> _assemblies = new Dictionary<string, Assembly>();

    /// <summary>
    /// The body is empty: calling Install only makes the runtime run the static constructor, and it
    /// runs once per application domain.
    /// </summary>
    public static void Install()
    {
    }

    static WpfTypes()
    {
        // The Mono.Runtime type exists only under Mono; elsewhere nothing is installed.
        if (Type.GetType("Mono.Runtime") == null)
            return;
        var program = Assembly.Load("PeltaFen.OnlineConsultant");
        // Single throws unless the test assembly carries exactly one metadata entry with this key.
        var referenceDirectory = typeof(WpfTypes).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
            .Single(a => a.Key == "WpfReferenceAssemblies").Value;
        // Reflection-only loads of the program's dependencies are resolved from the reference
        // folder first, then from the program's own folder, then by name.
        AppDomain.CurrentDomain.ReflectionOnlyAssemblyResolve += (s, e) =>
        {
            var file = Path.Combine(referenceDirectory, new AssemblyName(e.Name).Name + ".dll");
            if (File.Exists(file)) return Assembly.ReflectionOnlyLoadFrom(file);
            var local = Path.Combine(Path.GetDirectoryName(program.Location), new AssemblyName(e.Name).Name + ".dll");
            if (File.Exists(local)) return Assembly.ReflectionOnlyLoadFrom(local);
            return Assembly.ReflectionOnlyLoad(e.Name);
        };
        // The reflection-only copy lets the program's types be examined, with WPF references
        // resolved to the reference assemblies.
        var image = Assembly.ReflectionOnlyLoadFrom(program.Location);
        Type[] types;
        // Types that fail to load are null in ex.Types and are dropped, so the scan keeps whatever
        // did load.
        try { types = image.GetTypes(); } catch (ReflectionTypeLoadException ex) { types = ex.Types.Where(t => t != null).ToArray(); }
        var needed = new List<Type>();
        // Base types, interfaces, field types and method signatures are scanned for WPF types;
        // Safe skips a member list that cannot be read.
        foreach (var t in types)
        {
            Collect(t.BaseType, needed);
            foreach (var i in t.GetInterfaces()) Collect(i, needed);
            const BindingFlags all = BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
            foreach (var f in Safe(() => t.GetFields(all))) Collect(f.FieldType, needed);
            foreach (var m in Safe(() => t.GetMethods(all)))
            {
                Collect(m.ReturnType, needed);
                foreach (var p in Safe(() => m.GetParameters())) Collect(p.ParameterType, needed);
            }
        }
        foreach (var name in Names)
        {
            var assemblyName = new AssemblyName(name);
            // AssemblyBuilderAccess.Run keeps the assemblies in memory only.
            var builder = AppDomain.CurrentDomain.DefineDynamicAssembly(assemblyName, AssemblyBuilderAccess.Run);
            _assemblies[name] = builder;
            _modules[name] = builder.DefineDynamicModule(name);
        }
        // Every type is defined first and only then created, because Create needs base and
        // declaring types that may be defined later in the list.
        foreach (var t in needed) Define(t);
        foreach (var b in _builders.Values.ToList()) Create(b);
        // AssemblyResolve fires only when a normal load fails; it returns the dynamic assembly by
        // simple name, and null leaves other failures as they are.
        AppDomain.CurrentDomain.AssemblyResolve += (s, e) =>
        {
            Assembly a;
            return _assemblies.TryGetValue(new AssemblyName(e.Name).Name, out a) ? a : null;
        };
    }

    /// <summary>
    /// ToArray runs a lazy sequence inside the try, so its errors are caught too; any failure gives
    /// an empty array.
    /// </summary>
    static IEnumerable<T> Safe<T>(Func<IEnumerable<T>> f) { try { return f().ToArray(); } catch { return new T[0]; } }

    static bool IsWpf(Type t) { return t != null && Names.Contains(t.Assembly.GetName().Name); }

    /// <summary>
    /// Arrays, pointers and by-ref types recurse into their element type, and constructed generics
    /// into their arguments and definition. A nested type's declaring type and the base type are
    /// added before the type itself, so needed comes out roughly in dependency order.
    /// </summary>
    static void Collect(Type t, List<Type> needed)
    {
        if (t == null) return;
        if (t.HasElementType) { Collect(t.GetElementType(), needed); return; }
        if (t.IsGenericType && !t.IsGenericTypeDefinition)
        {
            foreach (var a in t.GetGenericArguments()) Collect(a, needed);
            Collect(t.GetGenericTypeDefinition(), needed);
            return;
        }
        if (t.IsGenericParameter || !IsWpf(t) || needed.Contains(t)) return;
        if (t.IsNested) Collect(t.DeclaringType, needed);
        Collect(t.BaseType, needed);
        needed.Add(t);
        foreach (var i in t.GetInterfaces()) Collect(i, needed);
    }

    static Type Map(Type t)
    {
        if (t == null) return null;
        // A WPF type maps to its builder, defining it when needed; any other type maps to its
        // loaded runtime type, or to object if that cannot be found.
        if (IsWpf(t)) { TypeBuilder b; return _builders.TryGetValue(t.FullName, out b) ? b : Define(t); }
        return Type.GetType(t.AssemblyQualifiedName, false) ?? typeof(object);
    }

    static TypeBuilder Define(Type t)
    {
        TypeBuilder b;
        if (_builders.TryGetValue(t.FullName, out b)) return b;
        var attributes = TypeAttributes.Public;
        if (t.IsInterface) attributes = TypeAttributes.Public | TypeAttributes.Interface | TypeAttributes.Abstract;
        if (t.IsEnum || t.IsValueType)
        {
            // Enums and structs are sealed and derive from Enum or ValueType. Each enum member is
            // written as an int literal: the raw value goes through Int64 and is truncated
            // unchecked.
            b = _modules[t.Assembly.GetName().Name].DefineType(t.FullName, TypeAttributes.Public | TypeAttributes.Sealed, t.IsEnum ? typeof(Enum) : typeof(ValueType));
            if (t.IsEnum)
            {
                b.DefineField("value__", typeof(int), FieldAttributes.Public | FieldAttributes.SpecialName | FieldAttributes.RTSpecialName);
                foreach (var f in t.GetFields(BindingFlags.Public | BindingFlags.Static))
                    b.DefineField(f.Name, b, FieldAttributes.Public | FieldAttributes.Static | FieldAttributes.Literal).SetConstant(unchecked((int)Convert.ToInt64(f.GetRawConstantValue())));
            }
        }
        else if (t.IsNested)
        {
            var outer = Define(t.DeclaringType);
            // Nested types always derive from object, or from nothing when they are interfaces.
            b = outer.DefineNestedType(t.Name, t.IsInterface ? TypeAttributes.NestedPublic | TypeAttributes.Interface | TypeAttributes.Abstract : TypeAttributes.NestedPublic, t.IsInterface ? null : typeof(object));
        }
        else
        {
            var baseType = t.IsInterface ? null : (t.BaseType == null ? typeof(object) : Map(t.BaseType));
            // A sealed base that is not a builder cannot be inherited, so object is used in its
            // place.
            b = _modules[t.Assembly.GetName().Name].DefineType(t.FullName, attributes, baseType is TypeBuilder || baseType == null || !baseType.IsSealed ? baseType : typeof(object));
        }
        // Only the names of the generic parameters are copied.
        if (t.IsGenericTypeDefinition) b.DefineGenericParameters(t.GetGenericArguments().Select(a => a.Name).ToArray());
        // The builder is registered before interface methods are mapped, so a signature that names
        // the type itself finds it instead of defining it again.
        _builders[t.FullName] = b;
        if (t.IsInterface)
        {
            foreach (var m in t.GetMethods())
            {
                try
                {
                    var ps = m.GetParameters().Select(p => Map(p.ParameterType)).ToArray();
                    // Each interface method becomes abstract; a method whose types cannot be
                    // mapped is skipped by the empty catch.
                    b.DefineMethod(m.Name, MethodAttributes.Public | MethodAttributes.Abstract | MethodAttributes.Virtual | MethodAttributes.NewSlot | MethodAttributes.HideBySig, Map(m.ReturnType), ps);
                }
                catch { }
            }
        }
        return b;
    }

    /// <summary>
    /// The base and declaring builders are created first, since CreateType needs them finished.
    /// Classes get a private parameterless constructor whose body is a single ret.
    /// </summary>
    static void Create(TypeBuilder b)
    {
        if (b.IsCreated()) return;
        if (b.BaseType is TypeBuilder) Create((TypeBuilder)b.BaseType);
        if (b.DeclaringType is TypeBuilder) Create((TypeBuilder)b.DeclaringType);
        if (!b.IsInterface && !b.IsValueType)
            b.DefineConstructor(MethodAttributes.Private, CallingConventions.Standard, Type.EmptyTypes).GetILGenerator().Emit(OpCodes.Ret);
        b.CreateType();
    }
}
