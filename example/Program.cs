using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Plays Unity's part: creates FileLoader with its Text, calls Start, then presses a button for
/// each line read ("uninstall" or "quit") and prints the screen after each.
/// </summary>
public static class Program
{
   public static void Main()
   {
      bool quit = false;
      Application.quitting += () => quit = true;

      FileLoader loader = new FileLoader();
      loader.maintext = new Text();
      typeof(FileLoader).GetMethod("Start", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(loader, null);
      Console.WriteLine(loader.maintext.text);

      string line;
      while (!quit && (line = Console.ReadLine()) != null)
      {
         if (line == "uninstall")
         {
            loader.StartUninstall();
         }
         else if (line == "quit")
         {
            loader.quitApplication();
         }
         else
         {
            continue;
         }
         Console.WriteLine(loader.maintext.text);
      }
   }
}
