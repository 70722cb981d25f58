/*
 * An entity tile that shows a message through a TextMesh on the fx layer, starts hidden and is
 * listed in the map's shameList. Kill unlists it, destroys the text object and skips pooling.
 */
using System.Collections.Generic;
using UnityEngine;

public class Shame : Tile {
  public TextMesh textMesh;
  public string msg;

  public Shame(string msg, Pos p, Chunk chunk) : base("Shame", p, "entity", chunk){
    this.msg = msg;
    textMesh = gameObject.GetComponent<TextMesh>();
    gameObject.GetComponent<MeshRenderer>().sortingLayerName = "fx";
    textMesh.text = msg;
    gameObject.GetComponent<MeshRenderer>().enabled = false;
    Tile.map.shameList.Add(this);
  }

  public override void Kill(bool pool = true){
    Tile.map.shameList.Remove(this);
    GameObject.Destroy(textMesh.gameObject);
    base.Kill(false);
  }
}
