/*
 * A one-shot goal tile. When its sensor reports a collider entering, Hit puts the game into the
 * ending state and hides this tile. It then spawns the cannon animation in the tile's place and
 * hooks that animation's end-of-movie event to gc.EndGame.
 */
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;

public class EndCannon : Tile {

  public CircleCollider2D sensor;

  public GameObject cannonAnim;

  /// <summary>
  /// Guards Hit so the ending sequence runs only once, even if the sensor reports further enters.
  /// </summary>
  public bool triggered = false;

  public EndCannon(Pos p, Chunk chunk) : base("EndCannon", p, "entity", chunk) {

    sensor = gameObject.GetComponent<CircleCollider2D>();

    map.AddColliderEnter(sensor, Hit);

  }

  public void Hit(Collider2D c) {
    if (!triggered) {
      gc.player.Ending();

      // The camera target is this tile's position shifted by (0, 2), eased with the revive
      // interpolation.
      gc.camControl.setTarget(ScreenVec(pos + new Pos(0, 2)), CameraControl.REVIVE_INTERPOLATION);
      
      gc.state = GameController.State.ENDING;

      gameObject.SetActive(false);

      // The animation is parented to gc.anchor and given this tile's local position, so it appears
      // where the tile was.
      cannonAnim = Object.Instantiate(Lib.inst.endCannonAnimFab);
      cannonAnim.transform.SetParent(gc.anchor);
      cannonAnim.transform.localPosition = this.transform.localPosition;

      gc.gameUI.HideUI();

      GAFHandler gafHandler = cannonAnim.GetComponentInChildren<GAFHandler>();
      // A new UnityEvent is assigned, so listeners already on the prefab's event are dropped and
      // EndGame is the one listener added here.
      gafHandler.endOfMovieAction = new UnityEvent();
      gafHandler.endOfMovieAction.AddListener(gc.EndGame);

      triggered = true;

      Achievements.Unlock(Achievements.ID.ENDING);

      SoundManager.QueueSound("end-cannon-squeak");
    }
  }

  public override void Kill(bool pool = true) {
    map.RemoveColliderEnter(sensor);
    // Passes false to the base Kill whatever value of pool was given.
    base.Kill(false);
  }

}

//:-|
