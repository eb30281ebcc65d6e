/*
 * Drives the player body in the XY plane from input. Horizontal speed is set outright each frame,
 * gravity is applied by hand, and a jump is allowed only after resting on an upward-facing
 * surface.
 */
using UnityEngine;

public class ProtoMovement : MonoBehaviour {

  Rigidbody rb;
  bool jumpOK;

  Vector3 startPosition;

  float xspeed = 4.00f;
  float grav = 14.00f;
  float jump = 6.00f;
  
  // Use this for initialization
  void Start () {
    rb = GetComponent<Rigidbody>();
    startPosition = transform.position;
  }

  public void OnCollisionStay(Collision collision) {
    // Only the first contact is checked; a normal with y above 0.3 counts as ground.
    if (collision.contacts[0].normal.y > 0.3f) {
      jumpOK = true;
    }
  }

  public void ResetPosition() {
    transform.position = startPosition;
    rb.velocity = Vector3.zero;
    gameObject.SetActive(false);
  }

  // Update is called once per frame
  void Update () {

    Vector3 moveVector = new Vector2(Input.GetAxisRaw("Horizontal"), Input.GetAxisRaw("Vertical"));
  
    if (Input.GetButtonDown("Jump")) {
      if (jumpOK) {
        rb.velocity = new Vector3(rb.velocity.x, jump, 0.0f);
        jumpOK = false;
      }
    }

    // Overwrites x and zeroes z every frame, and takes grav (14 per second squared) off the
    // vertical speed.
    rb.velocity = new Vector3(moveVector.x*xspeed, rb.velocity.y - grav*Time.deltaTime, 0.0f);

  }
}
