/*
 * Models an enemy: its type sets weapon, cost and health, and fixRect keeps the hitbox following
 * loc.
 */
using Microsoft.Xna.Framework;

namespace RoboRancher {
  public class Enemy {
    public Weapon weapon;
    public Rectangle rect;
    public Vector2 loc;
    public EType etype;
    public float health, defense;
    public bool alive;
    public int cost;
    public Enemy(EType thisetype, Vector2 thisloc) {
      etype = thisetype;
      loc = thisloc;
      alive = true;
      // Hitbox is 32 by 64 with its top-left at loc minus 16, e.g. loc (100,100) gives (84,84).
      rect = new Rectangle((int)loc.X - 16, (int)loc.Y - 16, 32, 64);
      if (etype == EType.PewTow) {
        weapon = new Weapon(WType.PewPew);
        cost = 500;
        health = 10;
      } else if (etype == EType.BeamTow) {
        weapon = new Weapon(WType.Beam);
        cost = 1000;
        health = 10;
      } else if (etype == EType.Mine) {
        weapon = new Weapon(WType.Explode);
        cost = 1500;
        health = 10;
      }
    }//ctor
    public void Tick() {
    }//tick
    public void fixRect() {
      // Only the corner moves; the size keeps its constructor values.
      rect.X = (int)loc.X - 16;
      rect.Y = (int)loc.Y - 16;
    }//fixrect
  }//class
}
