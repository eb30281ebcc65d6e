using UnityEngine;

public class Unobscurer : MonoBehaviour {

  // Use this for initialization
  void Start () {
	
  }
  
  // Update is called once per frame
  void Update () {
    // Checked every frame because the position can change; the mesh is hidden while z is below
    // -0.1.
    if (transform.position.z < -0.1f) {
      (GetComponent<MeshRenderer>()).enabled = false;
    } else {
      (GetComponent<MeshRenderer>()).enabled = true;
    }
  }
}
