/*
 * Holds tunable movement and camera settings, the player's runtime movement state, and references
 * to the player prefab's colliders, body and markers. It also passes its own 2D physics callbacks
 * to per-collider handlers. The static map field must be set before any trigger or collision
 * fires. Each callback looks up the other collider in one of map's handler dictionaries and calls
 * the stored delegate only when that collider has an entry.
 */
using UnityEngine;

public class PlayerStats : MonoBehaviour {
  /// <summary>
  /// Shared by every instance; while it is null, each physics callback below throws a
  /// NullReferenceException.
  /// </summary>
  public static Map map;

  [Header("settings:")]
  public float baseSpeed = 70;
  public float jumpSpeed = 150;
  public float speedAcc = 25;
  public float springRatio = 1.5f;
  public float swapSpeed = 16;
  public int pipeSpeed = 8;
  public float onFloorGrace = 2;
  public float minSwapFailDist = 10;
  public float swapBoostY = 50;
  public float cameraAdjustSpeed = 2;

  [Header("runtime vars:")]
  public Player.State state;
  public float speed;
  public float onFloor;
  public bool canSwap;
  public int turnAroundCount;
  public int turnStopCount;
  public bool turnStop;
  public bool hipCollision;
  public bool toeCollision;
  public Vector2 cameraWalk;
  public Vector2 cameraJump;
  public Vector2 cameraFall;
  public Vector2 cameraSwap;

  [Header("result camera:")]
  public Vector2 cameraLook;

  [Header("prefab elements:")]
  public CircleCollider2D leftWheel;
  public CircleCollider2D rightWheel;
  public BoxCollider2D bodyBox;
  public Rigidbody2D rigidBody;
  public SpriteRenderer arrows;
  public Transform marker;
  public Transform marker1;
  public Transform marker2;
  public Transform marker3;
  public Player player;

  void OnTriggerEnter2D(Collider2D c){
    if (map.colliderEnters.ContainsKey(c)){
      map.colliderEnters[c](c);
    }
  }
  void OnTriggerExit2D(Collider2D c){
    if (map.colliderExits.ContainsKey(c)){
      map.colliderExits[c](c);
    }
  }
  void OnTriggerStay2D(Collider2D c){
    if (map.colliderStays.ContainsKey(c)){
      map.colliderStays[c](c);
    }
  }
  /// <summary>
  /// Keyed on the other collider of the contact, but the handler receives the whole Collision2D,
  /// not just the collider.
  /// </summary>
  void OnCollisionEnter2D(Collision2D c){
    if (map.collisionEnters.ContainsKey(c.collider)){
      map.collisionEnters[c.collider](c);
    }
  }
}
