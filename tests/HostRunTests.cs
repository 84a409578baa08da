namespace Tests
{
  using Xunit;

  /// <summary>
  /// The static constructor runs once a process and looks beside the running executable, so every
  /// run lays out its own host folder and subassembly folder and starts the example host in Mono.
  /// </summary>
  public class HostRunTests : System.IDisposable
  {
    private const string HelperName = "ef93bbdaf4714f079add7d6893de3ac4_Proxy.dll";
    /// <summary>
    /// Each test instance gets its own random root, so no run sees another test's helper.
    /// </summary>
    private readonly string _root = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.IO.Path.GetRandomFileName());
    private readonly string _hostFolder;
    private readonly string _subassemblyFolder;

    public HostRunTests()
    {
      string built = System.AppDomain.CurrentDomain.BaseDirectory;
      _hostFolder = System.IO.Directory.CreateDirectory(System.IO.Path.Combine(_root, "host")).FullName;
      _subassemblyFolder = System.IO.Directory.CreateDirectory(System.IO.Path.Combine(_root, "subassembly")).FullName;
      System.IO.File.Copy(System.IO.Path.Combine(built, "Host.exe"), HostPath("Host.exe"));
      System.IO.File.Copy(System.IO.Path.Combine(built, "ProxyDllTemplate.tpl"), HostPath("ProxyDllTemplate.tpl"));
      System.IO.File.Copy(System.IO.Path.Combine(built, "Bordstein_mit_Fase.dll"), SubassemblyPath("Bordstein_mit_Fase.dll"));
    }

    public void Dispose()
    {
      System.IO.Directory.Delete(_root, true);
    }

    private string HostPath(string name)
    {
      return System.IO.Path.Combine(_hostFolder, name);
    }

    private string SubassemblyPath(string name = HelperName)
    {
      return System.IO.Path.Combine(_subassemblyFolder, name);
    }

    private (int ExitCode, string Output, string Error) RunHost()
    {
      // Both paths are quoted because the temp root may contain spaces.
      System.Diagnostics.ProcessStartInfo start = new System.Diagnostics.ProcessStartInfo("mono", "\"" + HostPath("Host.exe") + "\" \"" + SubassemblyPath("Bordstein_mit_Fase.dll") + "\"");
      start.UseShellExecute = false;
      start.RedirectStandardOutput = true;
      start.RedirectStandardError = true;
      using (System.Diagnostics.Process process = System.Diagnostics.Process.Start(start))
      {
        // Stderr is read asynchronously while stdout is read to the end, so neither pipe can fill
        // and block the host while the other is being drained.
        System.Threading.Tasks.Task<string> error = process.StandardError.ReadToEndAsync();
        string output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return (process.ExitCode, output, error.Result);
      }
    }

    [Fact]
    public void FirstUseBuildsHelperBesideSubassemblyAndForwardsAllFourCalls()
    {
      var run = RunHost();

      // On failure the host's stderr becomes the assertion message.
      Assert.True(run.ExitCode == 0, run.Error);
      string filled = " Bordstein_mit_Fase ef93bbdaf4714f079add7d6893de3ac4 10.5.604.0";
      Assert.Equal(
        new[] { "GetLogicalNames" + filled, "GetInputParameters" + filled, "GetOutputParameters" + filled, "Draw" + filled },
        run.Output.Split(new[] { '\n' }, System.StringSplitOptions.RemoveEmptyEntries));
      Assert.True(System.IO.File.Exists(SubassemblyPath()));
      // The helper is written beside the subassembly, never into the host folder.
      Assert.False(System.IO.File.Exists(HostPath(HelperName)));
    }

    [Fact]
    public void HelperIsRebuiltOnlyWhenTemplateIsNewerAndStillLoadedWithoutTemplate()
    {
      Assert.Equal(0, RunHost().ExitCode);
      System.DateTime helperTime = new System.DateTime(2020, 1, 1);
      System.IO.File.SetLastWriteTime(SubassemblyPath(), helperTime);

      // A template one day older than the helper must leave the helper untouched.
      System.IO.File.SetLastWriteTime(HostPath("ProxyDllTemplate.tpl"), helperTime.AddDays(-1));
      Assert.Equal(0, RunHost().ExitCode);
      Assert.Equal(helperTime, System.IO.File.GetLastWriteTime(SubassemblyPath()));

      // A template one day newer forces a rebuild, so the helper's write time moves past the
      // template's.
      System.IO.File.SetLastWriteTime(HostPath("ProxyDllTemplate.tpl"), helperTime.AddDays(1));
      Assert.Equal(0, RunHost().ExitCode);
      Assert.True(System.IO.File.GetLastWriteTime(SubassemblyPath()) > helperTime.AddDays(1));

      // With the template gone, the host must still load the helper it already built.
      System.IO.File.Delete(HostPath("ProxyDllTemplate.tpl"));
      var run = RunHost();
      Assert.True(run.ExitCode == 0, run.Error);
      Assert.Contains("Draw Bordstein_mit_Fase", run.Output);
    }

    [Fact]
    public void TemplateThatDoesNotCompileIsReportedWithCompilerErrorsAndLeavesNoHelper()
    {
      Assert.Equal(0, RunHost().ExitCode);
      string template = System.IO.File.ReadAllText(HostPath("ProxyDllTemplate.tpl"));
      System.IO.File.WriteAllText(HostPath("ProxyDllTemplate.tpl"), template.Replace("Report(\"Draw\");", "Report(\"Draw\")"));
      // The template must be newer than the existing helper, or the host would keep the helper and
      // never compile the broken source.
      System.IO.File.SetLastWriteTime(HostPath("ProxyDllTemplate.tpl"), System.IO.File.GetLastWriteTime(SubassemblyPath()).AddDays(1));

      var run = RunHost();

      Assert.NotEqual(0, run.ExitCode);
      Assert.Contains("Failed to compile assembly from source!", run.Error);
      Assert.Contains("error CS", run.Error);
      // The helper built by the first run must also be gone after the failed rebuild.
      Assert.False(System.IO.File.Exists(SubassemblyPath()));
    }
  }
}
