// Stand-in for the host CAD program's proxy template, which can't be had here. The subassembly
// fills in the three placeholders and compiles this file into its helper DLL; each method only
// writes its name and the filled-in values, so a run shows which call reached the helper.
namespace Autodesk.SubassemblyComposer.CivilRuntime
{
  public class %SubassemblyClassName_Proxy%
  {
    private static void Report(string methodName)
    {
      System.Console.WriteLine(methodName + " %SubassemblyClassName_Proxy% %XamlFileName_Proxy% %Version_Proxy%");
    }

    public void GetLogicalNames()
    {
      Report("GetLogicalNames");
    }

    public void GetInputParameters()
    {
      Report("GetInputParameters");
    }

    public void GetOutputParameters()
    {
      Report("GetOutputParameters");
    }

    public void Draw()
    {
      Report("Draw");
    }
  }
}
