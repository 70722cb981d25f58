/*
 * An integer grid coordinate for tiles and paths, with y growing downward: UP subtracts from y,
 * and ToVector3 negates y for screen space. It offers direction stepping, neighbour lists,
 * Manhattan distance, path string parsing and componentwise arithmetic. Equality compares x and y
 * only.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public struct Pos {
  public int x;
  public int y;
  public int d;

  public Pos(int x, int y){
    this.x = x;
    this.y = y;
    d = 0;
  }

  /// <summary>
  /// Returns a new position and leaves this one alone. A negative step moves the opposite way, and
  /// NONE or any unlisted direction returns this position unchanged.
  /// </summary>
  public Pos Dir(Tile.Dir d, int step = 1){
    switch(d){
      case Tile.Dir.UP:
        return new Pos(x, y - step);
      case Tile.Dir.RIGHT:
        return new Pos(x + step, y);
      case Tile.Dir.DOWN:
        return new Pos(x, y + step);
      case Tile.Dir.LEFT:
        return new Pos(x - step, y);
      default:
        return this;
    }
  }

  /// <summary>
  /// Mutates in place; because Pos is a struct, calling it on a copy changes only that copy.
  /// </summary>
  public void Step(Tile.Dir d, int step = 1){
    switch(d){
      case Tile.Dir.UP:
        y -= step;
        break;
      case Tile.Dir.RIGHT:
        x += step;
        break;
      case Tile.Dir.DOWN:
        y += step;
        break;
      case Tile.Dir.LEFT:
        x -= step;
        break;
    }
  }

  /// <summary>
  /// Moves one cell toward dest, changing one axis per call, with priority left, then down, then
  /// right, then up. It does nothing once dest is reached. E.g. from (2,2) toward (0,5) the first
  /// call gives (1,2).
  /// </summary>
  public void Step(Pos dest){
    if (dest.x < x){ x -= 1; }
    else if (dest.y > y){ y += 1; }
    else if (dest.x > x){ x += 1; }
    else if (dest.y < y){ y -= 1; }
  }

  /// <summary>
  /// Answers only for positions on the same row or column; diagonal or identical positions give
  /// NONE.
  /// </summary>
  public Tile.Dir DirTo(Pos p){
    if (p.x == x){
      if (p.y < y){ return Tile.Dir.UP; }
      else if (p.y > y){ return Tile.Dir.DOWN; }
    } else if (p.y == y){
      if (p.x < x){ return Tile.Dir.LEFT; }
      else if (p.x > x){ return Tile.Dir.RIGHT; }
    }
    return Tile.Dir.NONE;
  }

  public override string ToString(){
    return "(" + x + "," + y + ")";
  }
  public override bool Equals(System.Object obj){
    if (obj is Pos){
      return ((Pos)obj) == this;
    }
    return false;
  }
  public override int GetHashCode(){
    return base.GetHashCode();
  }

  /// <summary>
  /// Order runs clockwise from up: up, right, down, left. With eightWay a diagonal follows each of
  /// these, and with andCenter this position comes last.
  /// </summary>
  public List<Pos> GetNeighbours(bool eightWay = false, bool andCenter = false){
    List<Pos> neighbours = new List<Pos>();
    neighbours.Add(new Pos(x, y - 1));
    if (eightWay){ neighbours.Add(new Pos(x + 1, y - 1)); }
    neighbours.Add(new Pos(x + 1, y));
    if (eightWay){ neighbours.Add(new Pos(x + 1, y + 1)); }
    neighbours.Add(new Pos(x, y + 1));
    if (eightWay){ neighbours.Add(new Pos(x - 1, y + 1)); }
    neighbours.Add(new Pos(x - 1, y));
    if (eightWay){ neighbours.Add(new Pos(x - 1, y - 1)); }
    if (andCenter){ neighbours.Add(this); }
    return neighbours;
  }

  public int DistTo(Pos p){
    return Math.Abs(p.x - x) + Math.Abs(p.y - y);
  }
  public bool Aligned(Pos p){
    return p.x == x || p.y == y;
  }
  /// <summary>
  /// Scales to screen units with y negated, so higher row numbers sit lower on screen; z is offsetZ
  /// alone.
  /// </summary>
  public Vector3 ToVector3(float scale, float offsetX = 0, float offsetY = 0, float offsetZ = 0){
    return new Vector3(x * scale + offsetX, -y * scale + offsetY, offsetZ);
  }

  /// <summary>
  /// Reads bracketed pairs such as "[1,2]&gt;[3,2]&gt;[3,5]". A comma ends x, a closing bracket
  /// ends y and adds the point, and '[' and '&gt;' are skipped. Any other character is collected
  /// for the next number, so malformed text can make int.Parse throw.
  /// </summary>
  public static Pos[] ParsePath(string pathStr, bool loop = true){
    string tempXY = string.Empty;
    int x = 0;
    int y = 0;
    List<Pos> pathList = new List<Pos>();
    for (int i = 0; i < pathStr.Length; i++){
      if (pathStr[i] == ']'){
        y = int.Parse(tempXY);
        pathList.Add(new Pos(x, y));
        tempXY = string.Empty;
      } else if (pathStr[i] == ','){
        x = int.Parse(tempXY);
        tempXY = string.Empty;
      } else if (pathStr[i] != '>' && pathStr[i] != '['){
        tempXY += pathStr[i];
      }
    }
    // if the path is open and of acceptable length, traverse list backwards (minus first and last positions)
    if (loop && pathList.Count > 2){
      if (pathList[0].x != pathList[pathList.Count - 1].x || pathList[0].y != pathList[pathList.Count - 1].y){
        for (int i = pathList.Count - 2; i > 0; i--){
          pathList.Add(pathList[i]);
        }
      } else {
        pathList.RemoveAt(pathList.Count - 1);
      }
    }
    return pathList.ToArray();
  }

  /// <summary>
  /// Manhattan distance between the first two points of the looped path, or 0 when it has fewer
  /// than two.
  /// </summary>
  public static int ParsePathDist(string pathStr){
    Pos[] path = Pos.ParsePath(pathStr);
    if (path.Length >= 2){
      return path[0].DistTo(path[1]);
    } else {
      return 0;
    }
  }

  public static Pos operator + (Pos a, Pos b){
    return new Pos(a.x + b.x, a.y + b.y);
  }
  public static Pos operator - (Pos a, Pos b){
    return new Pos(a.x - b.x, a.y - b.y);
  }
  public static Pos operator * (Pos a, int b){
    return new Pos(a.x * b, a.y * b);
  }
  /// <summary>
  /// Integer division truncates toward zero on each axis and throws when b is 0.
  /// </summary>
  public static Pos operator / (Pos a, int b){
    return new Pos(a.x / b, a.y / b);
  }
  public static bool operator == (Pos a, Pos b){
    return a.x == b.x && a.y == b.y;
  }
  public static bool operator != (Pos a, Pos b){
    return a.x != b.x || a.y != b.y;
  }
}
