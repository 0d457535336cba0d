/*
 * Starts FileLoader by invoking its private Start through reflection, then checks what it puts on
 * screen, what is left in the package file after uninstalling, that quitting raises the quit event
 * and logs the Java call, and how the text scrolls. The constructor puts stubs/android at the
 * front of PATH and points PM_PACKAGES at this instance's temp file, which Dispose deletes. Each
 * test calls StartWith first, because Start takes the package list as it stands at that moment.
 */
using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Runs FileLoader as the example starts it, on the phone's stand-in (stubs/android first on PATH)
/// and a package list of each test's own. PATH and PM_PACKAGES are process-wide, so the tests stay
/// in this one class, which xunit runs one test at a time.
/// </summary>
public class FileLoaderTests : IDisposable
{
   private readonly string packages = Path.GetTempFileName();

   public FileLoaderTests()
   {
      string root = AppContext.BaseDirectory;
      // Walks up from the build output directory until it finds the one that holds stubs/android.
      while (!Directory.Exists(Path.Combine(root, "stubs", "android")))
      {
         root = Path.GetDirectoryName(root);
      }
      string stubs = Path.Combine(root, "stubs", "android");
      string path = Environment.GetEnvironmentVariable("PATH");
      // Each test builds a new instance, so this prefix check keeps PATH from gaining one more
      // entry per test; ":" is the Unix path separator.
      if (!path.StartsWith(stubs + ":"))
      {
         Environment.SetEnvironmentVariable("PATH", stubs + ":" + path);
      }
      Environment.SetEnvironmentVariable("PM_PACKAGES", packages);
   }

   public void Dispose()
   {
      File.Delete(packages);
   }

   private FileLoader StartWith(params string[] installed)
   {
      // Written before Start so that Start sees exactly these packages; with no arguments the file
      // is empty.
      File.WriteAllLines(packages, installed);
      FileLoader loader = new FileLoader();
      loader.maintext = new Text();
      Invoke(loader, "Start");
      return loader;
   }

   private static void Invoke(FileLoader loader, string name, params object[] args)
   {
      typeof(FileLoader).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(loader, args);
   }

   [Fact]
   public void StartCountsTheVendorsPackagesOnly()
   {
      FileLoader loader = StartWith("com.evdatro.a", "com.evdatro.uninstallall", "com.other.app");

      Assert.Contains("# installed apk's found: 2", loader.maintext.text);
   }

   [Fact]
   public void UninstallAllLeavesOnlyItsOwnAndOtherVendorsPackages()
   {
      FileLoader loader = StartWith("com.evdatro.a", "com.evdatro.b", "com.evdatro.uninstallall", "com.other.app");

      loader.StartUninstall();

      Assert.Equal(new[] { "com.evdatro.uninstallall", "com.other.app" }, File.ReadAllLines(packages));
      Assert.Contains("com.evdatro.a -> Success", loader.maintext.text);
      Assert.Contains("com.evdatro.b -> Success", loader.maintext.text);
      Assert.EndsWith("Done Uninstalling.", loader.maintext.text);
   }

   [Fact]
   public void UninstallRefusesABadNameAndEchoesPmsFailure()
   {
      FileLoader loader = StartWith("com.evdatro.bad name", "com.evdatro.gone");
      // Shrinks the file after Start, so the package named gone is still in the list Start took
      // but is no longer installed, and its uninstall fails.
      File.WriteAllLines(packages, new[] { "com.evdatro.bad name" });

      loader.StartUninstall();

      Assert.Contains("com.evdatro.bad name -> invalid package name", loader.maintext.text);
      Assert.Contains("com.evdatro.gone -> Failure", loader.maintext.text);
      Assert.Equal(new[] { "com.evdatro.bad name" }, File.ReadAllLines(packages));
   }

   [Fact]
   public void QuitFinishesTheActivityAndQuits()
   {
      FileLoader loader = StartWith();
      bool quit = false;
      Action onQuit = () => quit = true;
      StringWriter log = new StringWriter();
      TextWriter stderr = Console.Error;
      // Debug.Log writes to standard error, so redirecting it captures the Java calls that
      // quitApplication makes. The finally block restores standard error and removes the handler
      // so later tests are unaffected.
      Console.SetError(log);
      Application.quitting += onQuit;
      try
      {
         loader.quitApplication();
      }
      finally
      {
         Console.SetError(stderr);
         Application.quitting -= onQuit;
      }

      Assert.True(quit);
      Assert.Contains("com.unity3d.player.UnityPlayer.currentActivity.finishAndRemoveTask", log.ToString());
   }

   [Fact]
   public void LogScrollsATextTallerThan1800UpByItsOverflow()
   {
      FileLoader loader = StartWith();
      Text text = loader.maintext;
      text.rectTransform.localPosition = new Vector3(30f, 0f, 0f);

      // A one-line text is 20 high, which is under 1800, so y stays 0.
      Invoke(loader, "setText", "short");
      Assert.Equal(0f, text.rectTransform.localPosition.y);

      // Joining 100 nulls gives 99 newlines, or 100 lines, which is 2000 high at 20 a line. The
      // expected y is recomputed from whatever text setText leaves.
      text.text = string.Join("\n", new string[100]);
      Invoke(loader, "setText", "last");
      float height = new TextGenerator().GetPreferredHeight(text.text, text.GetGenerationSettings(text.rectTransform.rect.size));
      Assert.Equal(height - 1800f, text.rectTransform.localPosition.y);
      Assert.Equal(30f, text.rectTransform.localPosition.x);
   }
}
