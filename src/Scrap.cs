/*
 * Models a scrap pickup whose type sets its value and cost; fixRect keeps the 32-pixel square
 * hitbox centered on loc after it moves.
 */
using Microsoft.Xna.Framework;

namespace RoboRancher {
  public class Scrap {
    public SType stype;
    public int value;
    public Vector2 loc;
    public Rectangle rect;
    public bool alive;
    public int cost;
    public Scrap(SType thisstype, Vector2 thisloc) {
      stype = thisstype;
      loc = thisloc;
      alive = true;
      rect = new Rectangle((int)loc.X - 16, (int)loc.Y - 16, 32, 32);
      if (stype == SType.Plain) {
        value = 2;
        cost = 300;
      } else if (stype == SType.Gold) {
        value = 5;
        cost = 600;
      }
    }//ctor
    public void fixRect() {
      // Only the corner is rewritten; the size stays 32 by 32.
      rect.X = (int)loc.X - 16;
      rect.Y = (int)loc.Y - 16;
    }//fixrect
  }//class
}
