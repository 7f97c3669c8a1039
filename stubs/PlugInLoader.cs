// Part of the stand-in hosts for Revit and Rhino: loads a plug-in assembly as the host does, with
// its own dependencies, managed and native, found beside it.
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Loader;

internal static class PlugInLoader
{
    public static Assembly Load(string assemblyPath)
    {
        var resolver = new AssemblyDependencyResolver(assemblyPath);
        AssemblyLoadContext.Default.Resolving += (context, name) =>
        {
            var path = resolver.ResolveAssemblyToPath(name);
            return path == null ? null : context.LoadFromAssemblyPath(path);
        };
        AssemblyLoadContext.Default.ResolvingUnmanagedDll += (assembly, name) =>
        {
            var path = resolver.ResolveUnmanagedDllToPath(name);
            return path == null ? IntPtr.Zero : NativeLibrary.Load(path);
        };
        return AssemblyLoadContext.Default.LoadFromAssemblyPath(assemblyPath);
    }
}
