/*
 * Builds each level as a seeded cubic grid of cube beams with coins scattered through the empty
 * cells, then runs its timer, countdown, records and level changes. Start stores the player's
 * position and calls buildMap, which every reset and level change calls again to rebuild the
 * holder and all its children. Coins report back through CollectedCoin and DeletedCoin, which keep
 * coinCount. Reaching zero sets cleared, and Update then moves to the next level once finishTimer
 * runs out. Times are kept in PlayerPrefs under PB and WR keys with the level number appended.
 */
using System.Globalization;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class DistributeCubes : MonoBehaviour {

  public Transform Room;
  public GameObject cubePrototype;
  public GameObject coinPrototype;
  
  public int cubesAcross = 7;

  public int coinCount;
  public int coinTotal;
    
  [Range(0.0f,1.0f)]
  public float cubeChance = 0.25f;
  [Range(0.0f,1.0f)]
  public float coinChance = 0.25f;
  /// <summary>
  /// Upper bound on coins per level; the selection sampling in buildMap never places more.
  /// </summary>
  int initCoinsToAdd = 80;
    
  int cubesToAdd = 40;
  int coinsToAdd;
  float beamChance = 0.25f;

  bool canMakeNoise;
  public AudioClip[] coinSounds;
  public AudioClip lastCoinSound;
  public AudioClip startSound;
  public AudioClip tickSound;
  int soundIndex;

  int[,,] map;

  public GameObject cubeHolderProto;
  GameObject heldHolder;

  public int currentLevel;
  public float levelTimer;

  public Text levelText;
  public Text timerText;

  float finishTimer;
  public float countdownLength = 1.51f;
  public bool cleared;
  public GameObject finishRippleProto;
  public GameObject normalRippleProto;

  int countdown;

  Vector3 playerStartPos;
  public GameObject player;

  bool hWasZero;

  public string recordsUrl = "https://script.google.com/macros/s/SCRIPT_ID_PLACEHOLDER/exec";

  float pbForLevel;
  float wrForLevel;
  bool setPB;

  /// <summary>
  /// Splits seconds into minutes, seconds and truncated hundredths. For example, 75.456 gives 1, 15
  /// and 45, shown as 1:15.45, or as 1:15 when brief; NaN shows dashes.
  /// </summary>
  public static string prettyTime(float time, bool brief=false) {
    if (float.IsNaN(time)) {
      return "-:--.--";
    }
    int minute = Mathf.FloorToInt(time/60);
    int second = Mathf.FloorToInt(time-minute*60);
    int centiseconds = Mathf.FloorToInt((time-minute*60-second)*100);
    string result;
    if (brief) {
      result = string.Format("{0}:{1:D2}", minute, second);
    } else {
      result = string.Format("{0}:{1:D2}.{2:D2}", minute, second, centiseconds);
    }
    return result;
  }

  void updateLevelText() {
    if (setPB) {
      levelText.color = new Color(1.0f, 1.0f, 0.5f, 1.0f);
    } else {
      levelText.color = Color.white;
    }
    levelText.text = "Level " + currentLevel.ToString();
    // Zero means no time is stored, since the PlayerPrefs reads default to 0.
    if (pbForLevel != 0.0f) {
      levelText.text += " - PB: " + prettyTime(pbForLevel);
    }
    if (wrForLevel != 0.0f) {
      levelText.text += " - WR: " + prettyTime(wrForLevel);
    }
  }
  
  void Start()
  {
    playerStartPos = player.transform.position;
    buildMap(currentLevel);
  }

  void buildMap(int level) {
    pbForLevel = PlayerPrefs.GetFloat("PB"+currentLevel.ToString(), 0.0f);
    wrForLevel = PlayerPrefs.GetFloat("WR"+currentLevel.ToString(), 0.0f);
    setPB = false;
   
    levelText.color = Color.white;

    SendMessage("ResetRotation");
    
    player.transform.position = playerStartPos;
    player.GetComponent<Rigidbody>().velocity = Vector3.zero;
    
    countdown = 3;
    finishTimer = 3.0f;
    cleared = false;
    updateLevelText();

    coinTotal = 0;
    coinCount = 0;

    // Starting below zero lets the countdown run before timing begins; Update counts up from here.
    levelTimer = -countdownLength;
    // Seeding with the level number makes each level's layout the same every time it is built.
    Random.seed = level;

    coinsToAdd = initCoinsToAdd;
  
    if (heldHolder) {
      Destroy(heldHolder);
    }
    Room.rotation = Quaternion.identity;
    // A fresh holder under the reset Room parents every cube and coin, so destroying it above
    // clears the whole previous level.
    heldHolder = Instantiate(cubeHolderProto);
    heldHolder.transform.parent = Room;

    int total = cubesAcross * cubesAcross * cubesAcross;

    map = new int[cubesAcross,cubesAcross,cubesAcross];

    for (int a=0; a<cubesAcross; a++) {
      for (int b=0; b<cubesAcross; b++) {
        // Each (a,b) pair may yield a run of cells from min to max along the third index. Each
        // cell in the run is written under one of three index rotations, picked per cell, so a run
        // can spread across the three axes.
        if (Random.Range(0.0f,1.0f) < beamChance) {

          int min = Random.Range(0,cubesAcross);
          int max = Random.Range(0,cubesAcross);
          if (min>max) {
            int hold = min;
            min = max;
            max = hold;
          }

          for (int c=0; c<cubesAcross; c++) {
            if (c>=min && c<=max) {
              int dir = Random.Range(0,3);
              if (dir==0) {
                map[a,b,c] = 1;
              }
              if (dir==1) {
                map[b,c,a] = 1;
              }
              if (dir==2) {
                map[c,a,b] = 1;
              }
            }
          }
        }
      }
    }
     
    // Centres the grid on the origin: with 7 across, displace is -3 and cells span -3 to 3.
    float displace = -(cubesAcross-1)/2 ;  // Offset of coordinates from zero
    for (int i=0; i<cubesAcross; i++) {
      for (int j=0; j<cubesAcross; j++) {
        for (int k=0; k<cubesAcross; k++) {
  
          Vector3 p = new Vector3(i+displace, j+displace, k+displace);

          if (map[i,j,k] == 1) {
            GameObject newCube = Instantiate(cubePrototype, p, Quaternion.identity);
            newCube.transform.parent = heldHolder.transform;
            --cubesToAdd;
          } else {
            // A coin's chance is coinsToAdd over the cells left, cube cells included, so coins
            // spread evenly. Once coinsToAdd equals total, every remaining empty cell gets one,
            // and at zero none do.
            if (Random.Range(0, total) < coinsToAdd) {
              GameObject newCoin = Instantiate(coinPrototype, p, Quaternion.identity);
              newCoin.transform.parent = heldHolder.transform;
              ++coinCount;
              --coinsToAdd;
            }
          }
  
          total--;
        }
      }
    }

    // DeletedCoin later lowers both counts for coins that remove themselves on their first frame.
    coinTotal = coinCount;
  }

  void CollectedCoin(Vector3 posat ) {
    --coinCount;
    // canMakeNoise is reset in each Update, so only the first coin collected in a frame plays a
    // sound and ripple. Sounds cycle through coinSounds in order.
    if (canMakeNoise) {
      (GetComponent<AudioSource>()).PlayOneShot(coinSounds[soundIndex]);
      ++soundIndex;
      if (soundIndex>=coinSounds.Length) {
	soundIndex = 0;
      }
      // Instantiate a new particle.
      Instantiate(normalRippleProto, new Vector3(posat.x, posat.y, -7.0f), Quaternion.identity);
    }
    canMakeNoise = false;
    if (coinCount == 0) {
      cleared = true;
      (GetComponent<AudioSource>()).PlayOneShot(lastCoinSound);

      // Instantiate a new particle.
      Instantiate(finishRippleProto, new Vector3(posat.x,posat.y,-7.0f), Quaternion.identity);

      
      
      // New level record?
      if (wrForLevel == 0.0f || (levelTimer<wrForLevel)) {
	// The score is formatted with the invariant culture so the decimal point is a dot in the
	// request, and the request is started without being awaited.
	string url = recordsUrl+"?mode=submit&level="+currentLevel+"&score="+levelTimer.ToString(CultureInfo.InvariantCulture);

        new WWW(url);

	PlayerPrefs.SetFloat("WR"+currentLevel.ToString(), levelTimer);
	wrForLevel = levelTimer;
        setPB = true;
        updateLevelText();
      }
      
      // New personal best?
      if (pbForLevel == 0.0f || (levelTimer<pbForLevel)) {
	PlayerPrefs.SetFloat("PB"+currentLevel.ToString(), levelTimer);
	pbForLevel = levelTimer;
        setPB = true;
        updateLevelText();
      }
    }
  }

  void DeletedCoin() {
    // Both counts drop so that coinTotal counts only coins that stayed in the level.
    --coinCount; --coinTotal;
  }

  void Update() {
    // Holding Reset with a horizontal press changes level. hWasZero, taken from the previous
    // frame, makes a held direction change it only once.
    if (hWasZero && Input.GetButton("Reset")) {
      if (Input.GetAxisRaw("Horizontal") < 0.0f) {
        if (currentLevel>1) {
	  --currentLevel;
	  buildMap(currentLevel);
        }
      }
      if (Input.GetAxisRaw("Horizontal") > 0.0f) {
	++currentLevel;
	buildMap(currentLevel);
      }
    }
    hWasZero = Input.GetAxisRaw("Horizontal") == 0.0f;

    canMakeNoise = true ;

    if (!cleared) {
      // While the countdown runs, holding Reset freezes the timer; once it is positive it always
      // advances.
      if (levelTimer>0 || !Input.GetButton("Reset")) {
        levelTimer += Time.deltaTime;
      }
      timerText.text = prettyTime(levelTimer, true);
      timerText.color = new Color(1.0f, 1.0f, 1.0f, 0.5f);
      if (levelTimer < 0.0f) {
        timerText.text = string.Empty;
      }
    } else {
      finishTimer -= Time.deltaTime;
      timerText.text = prettyTime(levelTimer);
      timerText.color = new Color(1.0f, 1.0f, 0.5f, 1.0f);
      // After clearing, the final time shows for finishTimer seconds before the next level is
      // built.
      if (finishTimer <= 0.0f) {
	++currentLevel;
	buildMap(currentLevel);
      }
    }

    float countdownTime = levelTimer / -countdownLength;  // starts at 1, decreases to zero during countdown.

    // With countdownLength 1.51, countdownTime falls from 1 to 0. Ticks fire as levelTimer passes
    // -1.51, about -1.01 and about -0.50, and the start sound fires at 0. countdown then goes to
    // -1 and no further cues fire.
    if (((countdownTime) * 3.0f) < countdown && countdown>=0) {
      if (countdown==0) {
        (GetComponent<AudioSource>()).PlayOneShot(startSound);
        // Instantiate a new particle.
        Instantiate(finishRippleProto, new Vector3(player.transform.position.x,player.transform.position.y,-7.0f), Quaternion.identity);
      } else {
        (GetComponent<AudioSource>()).PlayOneShot(tickSound);
        // Instantiate a new particle.
        Instantiate(normalRippleProto, new Vector3(player.transform.position.x,player.transform.position.y,-7.0f), Quaternion.identity);
      }
      --countdown;
    }

    if (Input.GetButtonDown("Reset")) {
      buildMap(currentLevel);
    }

    if (Input.GetKeyDown(KeyCode.BackQuote))
      Camera.main.orthographic = !Camera.main.orthographic;	
    if (Input.GetKeyDown(KeyCode.Escape))
      Application.Quit();

  }
}
