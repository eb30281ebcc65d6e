/*
 * Coins report to their parents. Touching one sends CollectedCoin with its position and destroys
 * it. On its first Update a coin checks its axes for colliders: if any are hit it sends
 * DeletedCoin and removes itself, otherwise it turns its renderer on.
 */
using UnityEngine;

public class CoinCollect : MonoBehaviour {

  bool safe;

  public void OnTriggerEnter(Collider other) {
    // SendMessageUpwards reaches this object and its ancestors, and finding no receiver is not an
    // error.
    SendMessageUpwards("CollectedCoin", transform.position, SendMessageOptions.DontRequireReceiver);
    Destroy(gameObject);
  }

  // Use this for initialization
  void Start () {
	
  }
  
  // Update is called once per frame
  void Update () {
    if (!safe) {
      bool inTheWay = checkBreathingRoom();
      if (inTheWay) {
        SendMessageUpwards("DeletedCoin", SendMessageOptions.DontRequireReceiver);
        Destroy(gameObject);
      } else {
        (GetComponent<MeshRenderer>()).enabled = true;
      }
    }
    // Set after the first check, so the check runs only on the coin's first frame.
    safe = true;
  }

  /// <summary>
  /// On each axis, casts a 10-unit ray from the plane 10 units out on the coin's side toward the
  /// centre plane. A coordinate of exactly 0 casts from both sides, and any hit returns true.
  /// </summary>
  bool checkBreathingRoom() {

    bool result = false;

    if (transform.position.x >= 0) {
      result = result || Physics.Raycast(new Vector3(10, transform.position.y, transform.position.z), new Vector3(-1,0,   0), 10.0f);
    }
    if (transform.position.x <= 0) {
      result = result || Physics.Raycast(new Vector3(-10,transform.position.y, transform.position.z), new Vector3(1, 0,   0), 10.0f);
    }
    if (transform.position.y >= 0) {
      result = result || Physics.Raycast(new Vector3(transform.position.x,10, transform.position.z), new Vector3(0, -1,  0), 10.0f);
    }
    if (transform.position.y <= 0) {
      result = result || Physics.Raycast(new Vector3(transform.position.x,-10,transform.position.z), new Vector3(0, 1,   0), 10.0f);
    }
    if (transform.position.z >= 0) {
      result = result || Physics.Raycast(new Vector3(transform.position.x,transform.position.y, 10), new Vector3(0, 0,  -1), 10.0f);
    }
    if (transform.position.z <= 0) {
      result = result || Physics.Raycast(new Vector3(transform.position.x,transform.position.y,-10), new Vector3(0, 0,   1), 10.0f);
    }
    
    return result;
  }

}
