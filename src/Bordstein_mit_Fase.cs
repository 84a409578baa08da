/*
 * Builds a helper library from a template file in the host executable's folder the first time this
 * class is used, then passes four calls through reflection to an object loaded from that library.
 * The static constructor compiles when the helper DLL beside this assembly is missing or older
 * than the template. Compiling fills three placeholders in the template text and writes the DLL
 * with the CodeDom C# compiler. InitializeMethods then loads the DLL, caches the four methods and
 * creates one shared instance, which every public method calls.
 */
namespace Subassembly
{
  using System;

  class Bordstein_mit_Fase
  {
    /// <summary>
    /// Shared by all instances; each stays null until InitializeMethods finds the matching public
    /// method.
    /// </summary>
    private static System.Reflection.MethodInfo _DrawMethod;
    private static System.Reflection.MethodInfo _GetLogicalNamesMethod;
    private static System.Reflection.MethodInfo _GetInputParametersMethod;
    private static System.Reflection.MethodInfo _GetOutputParametersMethod;
    private static object _subassemblyProxy;

    /// <summary>
    /// Runs once, before the first use of the class; any exception thrown here turns into a
    /// TypeInitializationException, and the class can't be used for the rest of the process.
    /// </summary>
    static Bordstein_mit_Fase()
    {
      _subassemblyProxy = null;
      _DrawMethod = null;
      _GetLogicalNamesMethod = null;
      _GetInputParametersMethod = null;
      _GetOutputParametersMethod = null;

      string currentPath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
      string subassemblyDllPath = System.IO.Path.Combine(currentPath, "ef93bbdaf4714f079add7d6893de3ac4_Proxy.dll");
      string autocadFolder = System.IO.Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath);
      string templateFilePath = System.IO.Path.Combine(autocadFolder, "ProxyDllTemplate.tpl");
      bool needCompile = false;

      if (!System.IO.File.Exists(subassemblyDllPath))
      {
        needCompile = true;
      }
      else if (System.IO.File.Exists(templateFilePath))
      {
        System.DateTime subassemblyDllTime = System.IO.File.GetLastWriteTime(subassemblyDllPath);
        System.DateTime templateFileTime = System.IO.File.GetLastWriteTime(templateFilePath);

        // For example, if the template was saved after the DLL was built, the DLL is rebuilt; if
        // the template is absent but the DLL exists, the existing DLL is used as is.
        if (subassemblyDllTime < templateFileTime)
          needCompile = true;
      }

      if (needCompile)
      {
        String templateCodes = System.IO.File.ReadAllText(templateFilePath);
        string sourceCodes = templateCodes.Replace("%SubassemblyClassName_Proxy%", "Bordstein_mit_Fase");
        sourceCodes = sourceCodes.Replace("%XamlFileName_Proxy%", "ef93bbdaf4714f079add7d6893de3ac4");
        sourceCodes = sourceCodes.Replace("%Version_Proxy%", "10.5.604.0");

        string[] assemblies = { "System.Windows.Forms.dll", "Microsoft.CSharp.dll", "System.dll" };

        // With the old file removed, a failed compile leaves no outdated helper behind, so the
        // next run finds it missing and compiles again.
        if (System.IO.File.Exists(subassemblyDllPath))
          System.IO.File.Delete(subassemblyDllPath);

        CompileCodes(sourceCodes, assemblies, subassemblyDllPath);
      }

      InitializeMethods(subassemblyDllPath);
    }

    private static void InitializeMethods(string dllFile)
    {
      try
      {
        System.Reflection.Assembly assembly = System.Reflection.Assembly.LoadFrom(dllFile);
        // Passing true makes a missing type throw, and that lands in the catch below, which
        // reports it with the helper's path.
        Type type_subassemblyProxy = assembly.GetType("Autodesk.SubassemblyComposer.CivilRuntime.Bordstein_mit_Fase", true);

        // GetMethod returns null for a missing name and throws for an overloaded one, which the
        // catch reports as a load failure.
        _DrawMethod = type_subassemblyProxy.GetMethod("Draw");
        _GetLogicalNamesMethod = type_subassemblyProxy.GetMethod("GetLogicalNames");
        _GetInputParametersMethod = type_subassemblyProxy.GetMethod("GetInputParameters");
        _GetOutputParametersMethod = type_subassemblyProxy.GetMethod("GetOutputParameters");
        
        // Needs a public parameterless constructor; this single object receives every forwarded
        // call.
        _subassemblyProxy = System.Activator.CreateInstance(type_subassemblyProxy);
      }
      catch (Exception ex)
      {
        throw new System.ApplicationException("Failed to load the proxy assembly " + dllFile + "!", ex);
      }
    }

    private static void CompileCodes(string sourceCodes, string[] assembliesReferenced, string outputDLLPath)
    {
      // The third argument turns on debug information; without GenerateInMemory the output goes to
      // disk at outputDLLPath.
      System.CodeDom.Compiler.CompilerParameters compilerParams = new System.CodeDom.Compiler.CompilerParameters(assembliesReferenced, outputDLLPath, true);
      compilerParams.GenerateExecutable = false;

      using (Microsoft.CSharp.CSharpCodeProvider codeCompiler = new Microsoft.CSharp.CSharpCodeProvider())
      {
        System.CodeDom.Compiler.CompilerResults compileResult = codeCompiler.CompileAssemblyFromSource(compilerParams, sourceCodes);

        if (compileResult.Errors.HasErrors == true)
        {
          // Each CompilerError goes on its own line as its ToString text, which includes the file,
          // line and error number.
          throw new System.ApplicationException("Failed to compile assembly from source!" + System.Environment.NewLine
            + System.String.Join(System.Environment.NewLine, System.Linq.Enumerable.Cast<System.CodeDom.Compiler.CompilerError>(compileResult.Errors)));
        }
      }
    }

    /// <summary>
    /// If the helper has no Draw method, _DrawMethod is null and this call throws a
    /// NullReferenceException; the same holds for the other forwarding methods.
    /// </summary>
    public void Draw()
    {
      // Passing null means the target takes no arguments; any return value is discarded.
      _DrawMethod.Invoke(_subassemblyProxy, null);
    }

    public void GetLogicalNames()
    {
      _GetLogicalNamesMethod.Invoke(_subassemblyProxy, null);
    }
    public void GetOutputParameters()
    {
      _GetOutputParametersMethod.Invoke(_subassemblyProxy, null);
    }
    public void GetInputParameters()
    {
      _GetInputParametersMethod.Invoke(_subassemblyProxy, null);
    }
  }
}
