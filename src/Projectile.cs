/*
 * Flies a projectile straight to a target: the constructor fixes velocity and distance, and Tick
 * advances it until the distance runs out.
 */
using System;
using Microsoft.Xna.Framework;

namespace RoboRancher {
  public class Projectile {
    public PType ptype;
    public Vector2 loc, vel, tarloc;
    public float damage, splash, angle;
    public Vector2 center;
    public float speed, dist;
    public bool alive, friendly;
    public Projectile (PType thisptype, Vector2 thisloc, Vector2 thistarloc, bool isfriendly = false) {
      ptype = thisptype;
      loc = thisloc;
      tarloc = thistarloc;
      alive = true;
      friendly = isfriendly;
      if (ptype == PType.pew) {
        angle = 0;
        center = new Vector2(4, 4);
        damage = 1;
        splash = 4;
        speed = 2;
      }
      // For example, from (0,0) to target (6,8) gives dist 10 and vel (1.2,1.6) at speed 2, so it
      // lasts five ticks.
      vel = Vector2.Subtract(tarloc, loc);
      dist = vel.Length();
      vel.Normalize();
      vel = Vector2.Multiply(vel, speed);
    }//ctor
    public void Tick() {
      loc += vel;
      dist -= speed;
      // It dies once dist reaches zero, so the last step may overshoot the target.
      if (dist <= 0) alive = false;
    }
  }//class
}
