// Stand-in for the Unity engine (UnityEngine, UnityEngine.UI and the Java bridge): not Unity itself,
// only the types and members that FileLoader calls, so that it builds and runs outside the engine.
using System;
using System.Collections;

namespace UnityEngine
{
   public class Coroutine
   {
   }

   public class WaitForSeconds
   {
      public readonly float seconds;

      public WaitForSeconds(float seconds)
      {
         this.seconds = seconds;
      }
   }

   public class MonoBehaviour
   {
      // Runs the routine to its end at once, sleeping for each WaitForSeconds it yields; a nested
      // routine yielded from StartCoroutine has already run.
      public Coroutine StartCoroutine(IEnumerator routine)
      {
         while (routine.MoveNext())
         {
            WaitForSeconds wait = routine.Current as WaitForSeconds;
            if (wait != null)
            {
               System.Threading.Thread.Sleep(TimeSpan.FromSeconds(wait.seconds));
            }
         }
         return new Coroutine();
      }
   }

   public static class Debug
   {
      // Unity's player log: standard error, not the screen.
      public static void Log(object message)
      {
         Console.Error.WriteLine(message);
      }
   }

   public static class Application
   {
      public static event Action quitting;

      public static void Quit()
      {
         if (quitting != null)
         {
            quitting();
         }
      }
   }

   public struct Vector2
   {
      public float x;
      public float y;

      public Vector2(float x, float y)
      {
         this.x = x;
         this.y = y;
      }
   }

   public struct Vector3
   {
      public float x;
      public float y;
      public float z;

      public Vector3(float x, float y, float z)
      {
         this.x = x;
         this.y = y;
         this.z = z;
      }

      public static implicit operator Vector3(Vector2 v)
      {
         return new Vector3(v.x, v.y, 0f);
      }
   }

   public struct Rect
   {
      public Vector2 size;
   }

   public class RectTransform
   {
      public Vector3 localPosition;
      public Rect rect;
   }

   public struct TextGenerationSettings
   {
   }

   public class TextGenerator
   {
      // Every line of text is this tall; lines are not wrapped.
      public const float LineHeight = 20f;

      public float GetPreferredHeight(string str, TextGenerationSettings settings)
      {
         return str.Split('\n').Length * LineHeight;
      }
   }

   // A reference to a Java object, named by its class and the static fields that led to it.
   public class AndroidJavaObject : IDisposable
   {
      private readonly string name;

      public AndroidJavaObject(string name)
      {
         this.name = name;
      }

      public T GetStatic<T>(string fieldName)
      {
         return (T)(object)new AndroidJavaObject(name + "." + fieldName);
      }

      public void Call(string methodName, params object[] args)
      {
         Debug.Log("AndroidJavaObject -> " + name + "." + methodName);
      }

      // There is no Java VM behind the stand-in, so there is no reference to release.
      public void Dispose()
      {
      }
   }

   public class AndroidJavaClass : AndroidJavaObject
   {
      public AndroidJavaClass(string className) : base(className)
      {
      }
   }
}

namespace UnityEngine.UI
{
   public class Text
   {
      public string text = "";
      public RectTransform rectTransform = new RectTransform();

      public TextGenerationSettings GetGenerationSettings(Vector2 extents)
      {
         return new TextGenerationSettings();
      }
   }
}
