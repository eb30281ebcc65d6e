/*
 * On start, downloads lines of the form level:time and stores each positive time in PlayerPrefs
 * under WR plus the level. DistributeCubes reads these world records when it builds a level.
 */
using UnityEngine;
using System.Collections;
using System.Globalization;

public class WorldRecordRetriever : MonoBehaviour {

  public string url = "https://script.google.com/macros/s/SCRIPT_ID_PLACEHOLDER/exec?mode=retrieve";

  IEnumerator Start () {
    
    Debug.Log("fetching...");

   
    WWW w = new WWW(url);
    yield return w;
    string data = w.text;
    string[] rows = data.Split('\n');

    foreach (string row in rows) {
      string[] halves = row.Split(':');
      
      if (halves.Length==2 && halves[1].Length > 0) {

	string key = "WR" + halves[0];
	// A failed parse leaves val at 0, so that row is skipped.
	float val; float.TryParse(halves[1], NumberStyles.Float, CultureInfo.InvariantCulture, out val);
	if (val > 0.0f) {
          PlayerPrefs.SetFloat(key, val);
	}
      }
    }
  }
  
  // Update is called once per frame
  void Update () {
    
  }
}
