using UnityEngine;
using Xunit;

// The example's scene, run frame by frame; one test a job.
public class GameTests {
  DistributeCubes game = Example.Build();
  StringWriter output = new();

  public GameTests() { Console.SetOut(output); }

  static void frames(int n, params string[] held) {
    for (int i = 0; i < n; i++) {
      Input.Set(held);
      Engine.RunFrame();
    }
  }

  static string layout() => string.Join(" ", MonoBehaviour.FindObjectsOfType<MeshRenderer>().Select(m => m.gameObject.name + m.transform.position));

  int count(string text) => output.ToString().Split(text).Length - 1;

  [Fact]
  public void LevelLayoutFollowsFromItsNumber() {
    frames(1);
    var first = layout();
    Assert.Equal("Level 1", game.levelText.text);
    Assert.Contains("Cube", first);
    game = Example.Build();
    frames(1);
    Assert.Equal(first, layout());
  }

  [Fact]
  public void BlockedCoinIsRemovedAndClearOneShown() {
    frames(2);
    int coins = game.coinCount, total = game.coinTotal;
    GameObject place(GameObject prototype, float x, float y) {
      var made = MonoBehaviour.Instantiate(prototype, new Vector3(x, y, 20), Quaternion.identity);
      made.transform.parent = game.Room;
      return made;
    }
    place(game.cubePrototype, 5, 30);
    var blocked = place(game.coinPrototype, 20, 30);
    var clear = place(game.coinPrototype, 20, 40);
    frames(1);
    Assert.False(blocked);
    Assert.True(clear && clear.GetComponent<MeshRenderer>().enabled);
    Assert.Equal((coins - 1, total - 1), (game.coinCount, game.coinTotal));
  }

  [Fact]
  public void CountdownTicksThenTimerCountsUnlessResetIsHeld() {
    frames(50, "Reset");
    Assert.Equal(-game.countdownLength, game.levelTimer);
    Assert.Equal(0, count("sound: tick"));
    frames(1);
    Assert.Equal("", game.timerText.text);
    frames(150);
    Assert.Equal((3, 1), (count("sound: tick"), count("sound: start")));
    Assert.Equal("0:01", game.timerText.text);
  }

  [Fact]
  public void ResetRebuildsAndChangesLevelNeverBelowOne() {
    frames(1);
    var one = layout();
    frames(30);
    frames(1, "Reset");
    Assert.Equal((-game.countdownLength, one), (game.levelTimer, layout()));
    frames(1);
    frames(3, "Reset", "Horizontal=1");
    Assert.Equal("Level 2", game.levelText.text);
    Assert.NotEqual(one, layout());
    frames(1, "Reset");
    frames(1, "Reset", "Horizontal=-1");
    Assert.Equal(one, layout());
    frames(1, "Reset");
    frames(1, "Reset", "Horizontal=-1");
    Assert.Equal(1, game.currentLevel);
  }

  [Fact]
  public void BackQuoteTogglesCameraAndEscapeEndsTheRun() {
    frames(1, "BackQuote");
    frames(1, "BackQuote");
    Assert.True(Camera.main.orthographic);
    frames(1);
    frames(1, "BackQuote");
    Assert.False(Camera.main.orthographic);
    Console.SetIn(new StringReader("5\nEscape\nReset\n"));
    Example.Main([]);
    Assert.Equal(2, count(" | coins "));
  }

  [Fact]
  public void TimesShowPrettyAndInTheLevelText() {
    Assert.Equal("1:05", DistributeCubes.prettyTime(65.25f, true));
    Assert.Equal("-:--.--", DistributeCubes.prettyTime(float.NaN));
    PlayerPrefs.SetFloat("PB1", 65.25f);
    PlayerPrefs.SetFloat("WR1", 61);
    frames(1);
    Assert.Equal("Level 1 - PB: 1:05.25 - WR: 1:01.00", game.levelText.text);
  }

  [Fact]
  public void MeshInFrontOfThePlaneIsHidden() {
    frames(2);
    var cubes = MonoBehaviour.FindObjectsOfType<Unobscurer>();
    Assert.Contains(cubes, c => c.transform.position.z < -0.1f);
    Assert.All(cubes, c => Assert.Equal(c.transform.position.z >= -0.1f, c.GetComponent<MeshRenderer>().enabled));
  }

  [Fact]
  public void SpentRippleIsDestroyed() {
    var ripple = MonoBehaviour.Instantiate(game.normalRippleProto);
    frames(50);
    Assert.True(ripple);
    frames(20);
    Assert.False(ripple);
  }
}
