/*
 * Loads native DLLs into the process through the Win32 LoadLibrary call. Load throws a
 * LibraryLoadException when loading fails, and TryLoad returns false instead. LoadArchDependentDep
 * picks a DLL from a subfolder that matches the process bitness.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Core
{
  public class LibraryLoadException : Exception
  {
    public LibraryLoadException(string msg) : base(msg)
    {
    }
  }
  public static class Library
  {
    public static unsafe void Load(string path)
    {
      var ptr = NativeMethods.LoadLibrary(path);
      // LoadLibrary returns null on failure, and that is the only failure check here.
      if (ptr == null)
      {
        throw new LibraryLoadException("Failed to load library: " + path);
      }
    }

    public static unsafe bool TryLoad(string path)
    {
      var ptr = NativeMethods.LoadLibrary(path);
      if (ptr == null)
      {
        return false;
      }

      return true;
    }

    public static void LoadArchDependentDep(string basename)
    {
      string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
      string folder = Environment.Is64BitProcess ? "x86-64" : "x86";
      // For basename "foo", a 64-bit process loads <assembly folder>\x86-64\foo.dll, and a 32-bit
      // process loads <assembly folder>\x86\foo.dll.
      string binaryPath = Path.Combine(path, folder, basename + ".dll");
      Load(binaryPath);
    }

    private static class NativeMethods
    {
      [DllImport("Kernel32", CharSet = CharSet.Unicode)]
      public static extern unsafe void* LoadLibrary([MarshalAs(UnmanagedType.LPWStr)] string path);
    }
  }
}
