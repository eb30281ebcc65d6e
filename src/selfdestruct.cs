using UnityEngine;

public class selfdestruct : MonoBehaviour {

  ParticleSystem psys;

  // Use this for initialization
  void Start () {
    psys = GetComponent<ParticleSystem>();

  }
  
  // Update is called once per frame
  void Update () {
    // Removes the object once its particle system has no live particles left.
    if (!(psys.IsAlive())) {
      Destroy(gameObject);
    }
  }
}
