using UnityEngine;
using UnityEngine.UI;

// Plays Unity's part: builds the scene a Unity scene would hold and runs frames from standard input.
public static class Example {
  public static DistributeCubes Build(string address = "http://127.0.0.1:5080/") {
    Engine.Clear();
    new GameObject("Camera") { tag = "MainCamera" }.AddComponent<Camera>();
    var room = new GameObject("Room");
    var game = room.AddComponent<DistributeCubes>();
    room.AddComponent<AudioSource>();
    room.AddComponent<RoomRotation>();
    game.recordsUrl = address + "exec";
    room.AddComponent<WorldRecordRetriever>().url = game.recordsUrl + "?mode=retrieve";
    game.Room = room.transform;
    game.currentLevel = 1;
    var player = game.player = new GameObject("Player") { tag = "Player" };
    player.AddComponent<Rigidbody>();
    player.AddComponent<Collider>();
    player.AddComponent<ProtoMovement>();
    var cube = game.cubePrototype = prototype("Cube");
    cube.AddComponent<Collider>();
    cube.AddComponent<MeshRenderer>();
    cube.AddComponent<Unobscurer>();
    var coin = game.coinPrototype = prototype("Coin");
    coin.AddComponent<Collider>().isTrigger = true;
    coin.AddComponent<MeshRenderer>().enabled = false;
    coin.AddComponent<CoinCollect>();
    game.cubeHolderProto = prototype("Holder");
    game.normalRippleProto = ripple("Ripple");
    game.finishRippleProto = ripple("FinishRipple");
    game.levelText = new GameObject("LevelText").AddComponent<Text>();
    game.timerText = new GameObject("TimerText").AddComponent<Text>();
    game.coinSounds = [clip("coin1"), clip("coin2"), clip("coin3")];
    game.lastCoinSound = clip("lastCoin");
    game.startSound = clip("start");
    game.tickSound = clip("tick");
    return game;
  }

  /// <summary>
  /// Prototypes start inactive, so the engine's FindObjectsOfType, which keeps only live objects,
  /// neither updates nor counts them until a copy is made.
  /// </summary>
  static GameObject prototype(string name) {
    var g = new GameObject(name);
    g.SetActive(false);
    return g;
  }

  static GameObject ripple(string name) {
    var g = prototype(name);
    g.AddComponent<ParticleSystem>();
    g.AddComponent<selfdestruct>();
    return g;
  }

  static AudioClip clip(string name) => new AudioClip { name = name };

  // Each line is held for one frame, or for as many frames as a leading number says.
  public static void Main(string[] args) {
    var game = args.Length > 0 ? Build(args[0]) : Build();
    string line;
    // Stops at end of input, or as soon as a frame has called Application.Quit.
    while (!Application.quit && (line = Console.ReadLine()) != null) {
      var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
      // "5 Jump" gives five frames with Jump held. A line without a leading number runs one frame
      // with every word held. "0" or a negative number also runs one frame, and the number itself
      // is then held as a word.
      int count = words.Length > 0 && int.TryParse(words[0], out var n) ? n : 0;
      for (int i = 0; i < Math.Max(count, 1) && !Application.quit; i++) {
        Input.Set(words.Skip(count > 0 ? 1 : 0));
        Engine.RunFrame();
        // Integer division gives 16 ms, pacing frames near 60 per second.
        Thread.Sleep(1000 / 60);
      }
      // The state is printed once per input line, after all of that line's frames.
      var p = game.player.transform.position;
      Console.WriteLine($"{game.levelText.text} | {game.timerText.text} | coins {game.coinCount}/{game.coinTotal} | player {p.x:0.00} {p.y:0.00}");
    }
  }
}
