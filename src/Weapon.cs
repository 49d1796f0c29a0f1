/*
 * A weapon holding a firing cooldown that Tick counts down each frame and Fire resets. Its stats
 * and projectile depend on the weapon type, and only PewPew has any set; every other type keeps
 * default field values and Fire returns null for it.
 */
using Microsoft.Xna.Framework;

namespace RoboRancher
{
    public class Weapon
    {
        public WType wtype;
        public float angle;
        public float trackspeed;
        public int cooldown;
        /// <summary>
        /// Ticks until the weapon may fire again; 0 means ready.
        /// </summary>
        public int curcd;
        public float volleycount;
        public int range;
        public Vector2 center;

        public Weapon(WType thiswtype)
        {
            wtype = thiswtype;
            angle = 0;
            if (wtype == WType.PewPew)
            {
                trackspeed = 0.1f;
                range = 140;
                cooldown = 60;
                // A new PewPew starts fully cooled down, so it cannot fire for its first 60 ticks.
                curcd = cooldown;
                center = new Vector2(8,11);
            }
            else if (wtype == WType.Beam)
            {
            }
            else if (wtype == WType.Zap)
            {
            }
            else if (wtype == WType.Explode)
            {
            }
        }

        /// <summary>
        /// Cooldown is reset for every type, even when no projectile is made.
        /// </summary>
        public Projectile Fire(Vector2 loc, Vector2 tarloc, bool friendly=false)
        {
            Projectile newbullet = null;
            if (wtype == WType.PewPew)
            {
                newbullet = new Projectile(PType.pew, loc, tarloc,friendly);
            }
            else if (wtype == WType.Beam)
            {
            }
            else if (wtype == WType.Zap)
            {
            }
            else if (wtype == WType.Explode)
            {
            }
            curcd = cooldown;
            return newbullet;
        }

        /// <summary>
        /// Stops at 0 so readiness checks of curcd &lt;= 0 stay true.
        /// </summary>
        public void Tick()
        {
            if (curcd > 0)
                curcd--; 
        }
    }
}
