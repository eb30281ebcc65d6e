using System.Net;
using System.Net.Sockets;
using System.Reflection;
using UnityEngine;
using Xunit;
using static UnityEngine.Component;

// The example's scene, run frame by frame.
public class GameTests {
  /// <summary>
  /// Build clears every static engine store, so a test never sees objects, prefs or time left by
  /// another.
  /// </summary>
  DistributeCubes game = Example.Build();
  StringWriter output = new();

  /// <summary>
  /// Console is global, so this redirect also catches the lines printed by Example.Main in the
  /// camera test.
  /// </summary>
  public GameTests() { Console.SetOut(output); }

  /// <summary>
  /// Every frame gets the same held words; since a button is down only when the previous frame
  /// lacked it, a button held for n frames is pressed once, on the first.
  /// </summary>
  static void frames(int n, params string[] held) {
    for (int i = 0; i < n; i++) {
      Input.Set(held);
      Engine.RunFrame();
    }
  }

  /// <summary>
  /// Lists the name and position of each live object with a MeshRenderer; equal strings mean the
  /// same arrangement.
  /// </summary>
  static string layout() => string.Join(" ", FindObjectsOfType<MeshRenderer>().Select(m => m.gameObject.name + m.transform.position));

  /// <summary>
  /// Splitting by the text gives one more piece than it has occurrences; for example, "a x b x"
  /// split by "x" gives three pieces, hence two.
  /// </summary>
  int count(string text) => output.ToString().Split(text).Length - 1;

  /// <summary>
  /// Calls OnTriggerEnter on every live coin with the player's collider directly, then runs one
  /// frame so the game can react, and returns the timer it shows then.
  /// </summary>
  float clear(int wait) {
    frames(wait);
    foreach (var coin in FindObjectsOfType<CoinCollect>()) coin.OnTriggerEnter(game.player.GetComponent<Collider>());
    frames(1);
    return game.levelTimer;
  }

  /// <summary>
  /// Gives up silently after 200 frames spaced 10 ms apart, so until(() =&gt; false) just waits
  /// that long.
  /// </summary>
  static void until(Func<bool> done) {
    for (int i = 0; i < 200 && !done(); i++) {
      frames(1);
      Thread.Sleep(10);
    }
  }

  /// <summary>
  /// Port 0 lets the system pick a free port, which is released again, so nothing listens there
  /// unless the record server is started on it.
  /// </summary>
  static string freeAddress() {
    var probe = new TcpListener(IPAddress.Loopback, 0);
    probe.Start();
    int port = ((IPEndPoint)probe.LocalEndpoint).Port;
    probe.Stop();
    return $"http://127.0.0.1:{port}/";
  }

  static string get(string url) => new HttpClient().GetStringAsync(url).Result;

  // The records stand-in on a free port, once it answers.
  static string startRecords() {
    var address = freeAddress();
    // The server's entry point loops forever, so it runs on a background task.
    Task.Run(() => Assembly.Load("RecordServer").EntryPoint.Invoke(null, [new[] { address }]));
    // An empty retrieve answer means it is up with no records yet; a failed request means not yet
    // started.
    until(() => {
      try { return get(address + "exec?mode=retrieve") == ""; } catch { return false; }
    });
    return address;
  }

  [Fact]
  public void LevelLayoutFollowsFromItsNumber() {
    frames(1);
    var first = layout();
    Assert.Equal("Level 1", game.levelText.text);
    Assert.Contains("Cube", first);
    // A second build of level 1 must give the same layout.
    game = Example.Build();
    frames(1);
    Assert.Equal(first, layout());
  }

  [Fact]
  public void BlockedCoinIsRemovedAndClearOneShown() {
    frames(2);
    int coins = game.coinCount, total = game.coinTotal;
    GameObject place(GameObject prototype, float x, float y) {
      var made = Instantiate(prototype, new Vector3(x, y, 20), Quaternion.identity);
      made.transform.parent = game.Room;
      return made;
    }
    // The coin at y 30 shares its row with this cube; the coin at y 40 does not.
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
    // Holding Reset keeps the countdown at its full length, with no ticks yet.
    frames(50, "Reset");
    Assert.Equal(-game.countdownLength, game.levelTimer);
    Assert.Equal(0, count("sound: tick"));
    frames(1);
    Assert.Equal("", game.timerText.text);
    // These 150 frames advance Time.time by 2.5 seconds.
    frames(150);
    Assert.Equal((3, 1), (count("sound: tick"), count("sound: start")));
    Assert.Equal("0:01", game.timerText.text);
  }

  [Fact]
  public void ResetRebuildsAndChangesLevelNeverBelowOne() {
    game.player.transform.position = new Vector3(20, 20, 0);
    frames(1);
    var one = layout();
    frames(30);
    // Reset pressed alone rebuilds the same level and restarts the countdown.
    frames(1, "Reset");
    Assert.Equal((-game.countdownLength, one), (game.levelTimer, layout()));
    frames(1);
    // The frame without Reset lets the next Reset count as a fresh press.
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
    // "5" runs five empty frames and "Escape" one more, which quits, so only two status lines
    // print and "Reset" is never read.
    Console.SetIn(new StringReader("5\nEscape\nReset\n"));
    Example.Main([]);
    Assert.Equal(2, count(" | coins "));
  }

  [Fact]
  public void TimesShowPretty() {
    // 65.25 seconds shows as "1:05.25", or "1:05" when the second argument is true; NaN shows as
    // dashes.
    Assert.Equal(("1:05.25", "1:05", "-:--.--"), (DistributeCubes.prettyTime(65.25f), DistributeCubes.prettyTime(65.25f, true), DistributeCubes.prettyTime(float.NaN)));
  }

  [Fact]
  public void MeshInFrontOfThePlaneIsHidden() {
    frames(2);
    var cubes = FindObjectsOfType<Unobscurer>();
    Assert.Contains(cubes, c => c.transform.position.z < -0.1f);
    Assert.All(cubes, c => Assert.Equal(c.transform.position.z >= -0.1f, c.GetComponent<MeshRenderer>().enabled));
  }

  [Fact]
  public void SpentRippleIsDestroyed() {
    var ripple = Instantiate(game.normalRippleProto);
    // 50 frames is about 0.83 seconds, still within the ripple's one-second life; after 70 frames
    // it is gone.
    frames(50);
    Assert.True(ripple);
    frames(20);
    Assert.False(ripple);
  }

  [Fact]
  public void PlayerRunsFallsAndJumpsOnlyFromACube() {
    var body = game.player.GetComponent<Rigidbody>();
    // With unit boxes, the player comes to rest one unit above the cube's centre, at y 21.
    game.player.transform.position = new Vector3(20, 22, 0);
    Instantiate(game.cubePrototype, new Vector3(20, 20, 0), Quaternion.identity);
    // Jump is pressed while airborne, so it gives no lift, and the velocity is still downward.
    frames(1, "Jump", "Horizontal=1");
    Assert.Equal((4f, true), (body.velocity.x, body.velocity.y < 0));
    frames(40);
    Assert.Equal(21, game.player.transform.position.y, 3);
    Assert.Equal(0, body.velocity.y);
    frames(1, "Jump");
    Assert.True(body.velocity.y > 5);
  }

  [Fact]
  public void TakingCoinsPlaysTheNextSoundAndARipple() {
    game.player.transform.position = new Vector3(20, 20, 0);
    frames(2);
    foreach (var coin in FindObjectsOfType<CoinCollect>().Take(2)) {
      int ripples = FindObjectsOfType<ParticleSystem>().Length;
      coin.transform.position = game.player.transform.position;
      frames(1);
      Assert.False(coin.gameObject);
      Assert.Equal(ripples + 1, FindObjectsOfType<ParticleSystem>().Length);
    }
    Assert.Equal((game.coinTotal - 2, 1, 1), (game.coinCount, count("sound: coin1"), count("sound: coin2")));
  }

  [Fact]
  public void ClearingALevelKeepsTheBetterTimeAndMovesOn() {
    // Cleared text is shown in this yellow.
    var yellow = new Color(1, 1, 0.5f, 1);
    float best = clear(180);
    var shown = DistributeCubes.prettyTime(best);
    Assert.True(game.cleared && best > 0);
    Assert.Equal(1, count("sound: lastCoin"));
    Assert.Contains(FindObjectsOfType<ParticleSystem>(), p => p.gameObject.name == "FinishRipple(Clone)");
    Assert.Equal((shown, yellow), (game.timerText.text, game.timerText.color));
    Assert.Equal(("Level 1 - PB: " + shown + " - WR: " + shown, yellow), (game.levelText.text, game.levelText.color));
    frames(180);
    Assert.Equal("Level 2", game.levelText.text);
    frames(1, "Reset", "Horizontal=-1");
    // Waiting 240 frames instead of 180 makes the second clear slower, so both stored records keep
    // the first time.
    Assert.True(clear(240) > best);
    Assert.Equal((best, best), (PlayerPrefs.GetFloat("PB1", 0), PlayerPrefs.GetFloat("WR1", 0)));
  }

  [Fact]
  public void ResetPositionPutsThePlayerBackStoppedAndOff() {
    frames(10, "Horizontal=1");
    Assert.NotEqual(Vector3.zero, game.player.transform.position);
    game.player.GetComponent<ProtoMovement>().ResetPosition();
    var body = game.player.GetComponent<Rigidbody>();
    Assert.Equal((Vector3.zero, Vector3.zero, false), (game.player.transform.position, body.velocity, game.player.activeSelf));
  }

  [Fact]
  public void FetchedRecordsShowButZeroAndUnreachableLeaveThemAsTheyWere() {
    var address = startRecords();
    get(address + "exec?mode=submit&level=1&score=9.5");
    get(address + "exec?mode=submit&level=2&score=0");
    game = Example.Build(address);
    PlayerPrefs.SetFloat("WR2", 5);
    until(() => PlayerPrefs.GetFloat("WR1", 0) > 0);
    frames(1, "Reset");
    Assert.Equal(("Level 1 - WR: 0:09.50", 5f), (game.levelText.text, PlayerPrefs.GetFloat("WR2", 0)));
    // Nothing listens on this address, so the fetch fails and WR1 must stay 7.
    game = Example.Build(freeAddress());
    PlayerPrefs.SetFloat("WR1", 7);
    until(() => false);
    Assert.Equal(7, PlayerPrefs.GetFloat("WR1", 0));
  }

  [Fact]
  public void NewRecordIsSentAndFetchedBack() {
    var address = startRecords();
    game = Example.Build(address);
    float time = clear(120);
    // The submitted time reaches the server asynchronously, so the test polls until retrieve lists
    // it.
    until(() => get(address + "exec?mode=retrieve") == "1:" + time);
    game = Example.Build(address);
    until(() => PlayerPrefs.GetFloat("WR1", 0) > 0);
    Assert.Equal(time, PlayerPrefs.GetFloat("WR1", 0));
  }
}
