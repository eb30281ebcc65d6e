// A plain stand-in of the Unity engine: the UI text and the scene namespace that the scripts name.
namespace UnityEngine.UI {
  public class Text : Component { public string text = ""; public Color color; }
}
namespace UnityEngine.SceneManagement {
  public static class SceneManager { }
}
