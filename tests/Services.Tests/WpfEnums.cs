/*
 * Mono has no PresentationFramework. The program's settings class has three properties of its
 * enum types (WindowState, WindowStartupLocation, Dock), and the settings base class reflects over
 * every property, so touching Settings would fail. This supplies an assembly of that name holding
 * just those three enums, built in memory when the runtime asks for it.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;

namespace Services.Tests
{
    internal static class WpfEnums
    {
        private static Assembly _assembly;

        public static void Install()
        {
            AppDomain.CurrentDomain.AssemblyResolve += (sender, args) =>
            {
                var name = new AssemblyName(args.Name);
                if (name.Name != "PresentationFramework")
                    return null;
                return _assembly ?? (_assembly = Build(name));
            };
        }

        private static Assembly Build(AssemblyName name)
        {
            var assembly = AppDomain.CurrentDomain.DefineDynamicAssembly(name, AssemblyBuilderAccess.Run);
            var module = assembly.DefineDynamicModule(name.Name);
            Define(module, "System.Windows.WindowState", "Normal", "Minimized", "Maximized");
            Define(module, "System.Windows.WindowStartupLocation", "Manual", "CenterScreen", "CenterOwner");
            Define(module, "System.Windows.Controls.Dock", "Left", "Top", "Right", "Bottom");
            return assembly;
        }

        private static void Define(ModuleBuilder module, string type, params string[] names)
        {
            var builder = module.DefineEnum(type, TypeAttributes.Public, typeof(int));
            for (int i = 0; i < names.Length; i++)
                builder.DefineLiteral(names[i], i);
            builder.CreateType();
        }
    }
}
