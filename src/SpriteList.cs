using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A list of sprites kept as one field, such as the digit sprites of a number.
/// </summary>
public class SpriteList {
  public List<Sprite> list;
}
