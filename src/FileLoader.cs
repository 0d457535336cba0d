/*
 * Uninstalls, through a root shell, the Android packages that a grep at startup finds, and reports
 * progress in a scrolling UI text log. Start first runs a bare su, then lists the matching
 * packages once and drops one fixed package name from that list. StartUninstall runs a coroutine
 * that walks the stored list and spawns one shell per package, with half-second pauses between
 * them. Each step appends to maintext through setText, which pushes the text upward once it grows
 * past 1800 units. quitApplication finishes the Android task and then quits the player.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Diagnostics;
using System;
using System.Text.RegularExpressions;

public class FileLoader : MonoBehaviour
{

   /// <summary>
   /// Log target that every setText call appends to, so it must be assigned before Start runs.
   /// </summary>
   public Text maintext;

   /// <summary>
   /// Filled once in Start. The uninstall loop reads it but never removes entries, so running
   /// StartUninstall again walks the same names.
   /// </summary>
   private List<string> installedApks = new List<string>();

   void Start()
   {
         // Runs before the listing, so any su error or output appears in the log first.
         nonProcess();
         installedApks = GetLocalInstalledAPKs();
         // List.Remove deletes only the first match and does nothing if the name is absent.
         installedApks.Remove("com.evdatro.uninstallall");
   }

   public void StartUninstall()
   {
         StartCoroutine(UninstallAllEvdatroApps());
   }

   IEnumerator UninstallAllEvdatroApps()
   {
         setText("Initializing Uninstall");
         // Yielding the nested coroutine means this one ends only after the last package has been
         // handled.
         yield return StartCoroutine(UninstallApks());
   }

   private List<string> GetLocalInstalledAPKs()
   {
         List<string> installed = new List<string>();

         UnityEngine.Debug.Log("FileLoader -> start process: GetLocalInstalledAPKs");
         // Commands go to sh through standard input rather than as arguments, so stdin must be
         // redirected and then closed for sh to reach end of input and exit.
         ProcessStartInfo procStartInfo = new System.Diagnostics.ProcessStartInfo("/bin/sh");
         procStartInfo.CreateNoWindow = true;
         procStartInfo.UseShellExecute = false;

         procStartInfo.RedirectStandardInput = true;
         procStartInfo.RedirectStandardOutput = true;
         procStartInfo.RedirectStandardError = true;

         Process proc = new System.Diagnostics.Process();
         proc.StartInfo = procStartInfo;
         proc.Start();

         // grep filters inside the root shell, so only matching package lines reach standard
         // output.
         proc.StandardInput.WriteLine("su -c " + "'pm list packages | grep com.evdatro'");
         proc.StandardInput.Close();

         // Reads all of stderr before stdout; this blocks until the shell closes its error stream.
         UnityEngine.Debug.Log("FileLoader -> process error: " + proc.StandardError.ReadToEnd());
         string line;
         while ((line = proc.StandardOutput.ReadLine()) != null)
         {
               // Skips blank lines, which would otherwise add empty names that uninstallapk
               // rejects.
               if (line.CompareTo("") != 0)
               {
                     // pm prints lines like "package:com.evdatro.x". Stripping the prefix and
                     // trimming leaves "com.evdatro.x".
                     string apkfound = line.Replace("package:", "");
                     installed.Add(apkfound.Trim());
                     UnityEngine.Debug.Log("FileLoader -> installed apk found: " + apkfound);
               }
         }

         // The timeout is in milliseconds, and both streams have already been read to the end by
         // this point.
         proc.WaitForExit(10);
         proc.Close();

         UnityEngine.Debug.Log("FileLoader -> # apk's found: " + installed.Count);
         // The count is taken before Start removes the fixed name, so it can be one higher than
         // the number of packages uninstalled.
         this.setText("# installed apk's found: " + installed.Count);

         return installed;
   }

   IEnumerator UninstallApks()
   {
         setText("\nUninstalling...");
         // Each WaitForSeconds lets Unity redraw the log between the blocking shell calls, since
         // uninstallapk runs synchronously on the main thread.
         yield return new WaitForSeconds(0.5f);
         for(int i=0; i<installedApks.Count; i++)
         {
               uninstallapk(installedApks[i]);
               yield return new WaitForSeconds(0.5f);
         }
         setText("Done Uninstalling.");
   }

   private void uninstallapk(string packageName)
   {
         UnityEngine.Debug.Log("FileLoader -> Uninstalling: " + packageName);

         // Allows only letters, digits, dots and underscores, so a name cannot close the single
         // quotes in the su -c string below. For example, "com.a.b" passes and "x'; y" is
         // rejected.
         if(string.IsNullOrEmpty(packageName) || !Regex.IsMatch(packageName, "^[A-Za-z0-9._]+$"))
         {
            this.setText(packageName + " -> invalid package name");
            return;
         }

         UnityEngine.Debug.Log("FileLoader -> start process: uninstall apk");
         ProcessStartInfo procStartInfo = new System.Diagnostics.ProcessStartInfo("/bin/sh");
         procStartInfo.CreateNoWindow = true;
         procStartInfo.UseShellExecute = false;

         procStartInfo.RedirectStandardInput = true;
         procStartInfo.RedirectStandardOutput = true;
         procStartInfo.RedirectStandardError = true;

         Process proc = new System.Diagnostics.Process();
         proc.StartInfo = procStartInfo;
         proc.Start();

         string command = "su -c " + "'pm uninstall " + packageName + "'";
         proc.StandardInput.WriteLine(command);
         proc.StandardInput.Close();

         string errormessage = proc.StandardError.ReadToEnd();
         UnityEngine.Debug.Log("FileLoader -> process error: " + errormessage);
         // Stderr and stdout are reported separately, so one package can add two lines to the log.
         if(errormessage.Length > 0)
         {
            this.setText(packageName + " -> " + errormessage);
         }

         string returnpath = proc.StandardOutput.ReadToEnd();
         UnityEngine.Debug.Log("FileLoader -> uninstall return: " + returnpath);
         if(returnpath.Length > 0)
         {
            this.setText(packageName + " -> " + returnpath);
         }

         proc.WaitForExit(10);
         proc.Close();
   }

   private void nonProcess()
   {
      UnityEngine.Debug.Log("FileLoader -> nonProcess()");

      UnityEngine.Debug.Log("FileLoader -> start process: nonProcess()");
      ProcessStartInfo procStartInfo = new System.Diagnostics.ProcessStartInfo("/bin/sh");
      procStartInfo.CreateNoWindow = true;
      procStartInfo.UseShellExecute = false;

      procStartInfo.RedirectStandardInput = true;
      procStartInfo.RedirectStandardOutput = true;
      procStartInfo.RedirectStandardError = true;

      Process proc = new System.Diagnostics.Process();
      proc.StartInfo = procStartInfo;
      proc.Start();

      // Sends a bare su with no command and then closes stdin. Any output or error from it is
      // shown in the log.
      string command = "su";
      proc.StandardInput.WriteLine(command);
      proc.StandardInput.Close();

      string errormessage = proc.StandardError.ReadToEnd();
      UnityEngine.Debug.Log("FileLoader -> process error: " + errormessage);
      if(errormessage.Length > 0)
      {
         this.setText("nonProcess() -> " + errormessage);
      }

      string returnpath = proc.StandardOutput.ReadToEnd();
      UnityEngine.Debug.Log("FileLoader -> install return: " + returnpath);
      if(returnpath.Length > 0)
      {
         this.setText("nonProcess() -> " + returnpath);
      }

      proc.WaitForExit(10);
      proc.Close();
   }

   public void quitApplication()
   {
      UnityEngine.Debug.Log("FileLoader -> quitApplication()");

      AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
      AndroidJavaObject activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
      // finishAndRemoveTask ends the activity and removes it from recents. Application.Quit
      // follows to stop the Unity player.
      activity.Call("finishAndRemoveTask");

      // Releases the Java references held by both wrappers before quitting.
      unityPlayer.Dispose();
      activity.Dispose();
      System.GC.Collect();

      UnityEngine.Debug.Log("Handler -> quitApplication");
      Application.Quit();
   }

   private void setText(string message)
   {
      // Limit in the same units as the preferred height returned by CalculateBlockHeight.
      float maxHeight = 1800f;
      string currentText = this.maintext.text;
      currentText += "\n";
      currentText += message;
      this.maintext.text = currentText;

      float blockHeight = CalculateBlockHeight(this.maintext);
      // If the text is taller than 1800, the overflow is used as the vertical offset, so the log
      // scrolls up. For example, a height of 2000 gives 200.
      if(blockHeight > maxHeight)
      {
         // This only moves the text up. When the height is at or below 1800, the position is left
         // unchanged.
         float newYvalue = blockHeight-maxHeight;
         float currentX = this.maintext.rectTransform.localPosition.x;
         this.maintext.rectTransform.localPosition = new Vector2(currentX, newYvalue);
      }
   }

   private float CalculateBlockHeight(Text text)
   {
      TextGenerator textGen = new TextGenerator();
      // Measures with the rect's current size, so line wrapping matches the on-screen width.
      TextGenerationSettings generationSettings = text.GetGenerationSettings(text.rectTransform.rect.size);
      return textGen.GetPreferredHeight(text.text, generationSettings);
   }                  
}
