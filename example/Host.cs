// Stand-in for the host CAD program, which can't be had here: it does only the host's part, loading
// the subassembly's assembly by reflection and calling its four methods in the host's order.
namespace Example
{
  class Host
  {
    static void Main(string[] args)
    {
      System.Reflection.Assembly assembly = System.Reflection.Assembly.LoadFrom(args[0]);
      // The subassembly class is internal, so the host creates it through reflection.
      System.Type type = assembly.GetType("Subassembly.Bordstein_mit_Fase", true);
      object subassembly = System.Activator.CreateInstance(type, true);

      foreach (string methodName in new string[] { "GetLogicalNames", "GetInputParameters", "GetOutputParameters", "Draw" })
      {
        type.GetMethod(methodName).Invoke(subassembly, null);
      }
    }
  }
}
