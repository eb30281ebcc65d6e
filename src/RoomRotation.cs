/*
 * Lets a ResetRotation message put the room back to the identity rotation.
 */
using UnityEngine;

public class RoomRotation : MonoBehaviour {

  void ResetRotation() {
    transform.rotation = Quaternion.identity;
  }
}
