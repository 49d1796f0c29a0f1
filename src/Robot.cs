/*
 * Simulates one robot in a chamber whose speed, defense, attack, greed and hostility come from a
 * five-gene array. Tick is the per-frame driver: it counts down a decision timer and picks a
 * behavior when the timer hits zero (the rules depend on the chamber). It then moves or attacks,
 * and resolves collisions with other robots, enemies and the bounds. Target, Seek and Attack set
 * the target enemy or scrap and the facing that Move then follows. fixRect must run after any
 * change to loc so rect and weapon angle match position and facing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace RoboRancher
{
    public class Robot
    {
        public Facing face;
        public Behavior act;
        /// <summary>
        /// Ticks left until the next behavior decision; -1 means no further decisions are made,
        /// because Tick only decides when the counter reaches exactly 0.
        /// </summary>
        public int actcd;
        public Chamber chamber;
        public Vector2 loc;
        static public Random random = new Random();
        public float speed;
        public float attack;
        public float defense;
        public float greed;
        public float hostility;
        /// <summary>
        /// Gene order: 0 speed, 1 defense, 2 attack, 3 greed, 4 hostility; GeneName also reads the
        /// first five.
        /// </summary>
        public float[] rna;
        public Rectangle rect;
        public string modelname;
        public bool identified;
        /// <summary>
        /// One 11-character row per gene, so a gene rounded to tenths in 0..1 picks index 0..10.
        /// </summary>
        public String[] nameletters = new String[5]{"BDFGKTPVXYZ",
                                                  "AEROLNISXYZ",
                                                  "CMDJSPQRXYZ",
                                                  "NEVAOKERXYZ",
                                                  "TUPFEJSKXYZ"};
        public Enemy tarenemy;
        public Scrap tarscrap;
        public float health;
        public Weapon weapon;
        /// <summary>
        /// Set by Attack when a shot is ready; this class never clears it or spawns a projectile
        /// itself.
        /// </summary>
        public bool fired;

        /// <summary>
        /// genes needs at least five entries; rect is a 32x32 box centred on startloc.
        /// </summary>
        public Robot(Vector2 startloc, Chamber thischamber, float[] genes)
        {
            loc = startloc;
            rect = new Rectangle((int)startloc.X - 16, (int)startloc.Y - 16, 32, 32);
            face = Facing.South;
            chamber = thischamber;
            act = Behavior.Stop;
            // Starting at 1 makes the first Tick reach 0 and make a decision.
            actcd = 1;
            identified = false;
            rna = genes;
            speed = genes[0];
            defense = genes[1];
            attack = genes[2];
            greed = genes[3];
            hostility = genes[4];
            health = 10;
            modelname = GeneName();
            fired = false;
            // Only robots with attack above 0.05 get a weapon; Attack and the weapon-angle code
            // rely on weapon being non-null when a target exists.
            if (this.attack > 0.05)
            {
                weapon = new Weapon(WType.PewPew);
            }
        }

        public void Tick(Rectangle bounds, List<Robot> buddies, List<Enemy> enemies, List<Scrap> scraps)
        {
            if (this.weapon != null)
            {
                this.weapon.Tick();
            }
            // Decrement then clamp at -1, so an idle robot stays at -1 instead of counting down
            // forever.
            actcd--;
            if (actcd < -1)
                actcd = -1;
            if (actcd == 0)
            {
                if (this.chamber == Chamber.None)
                {
                    act = Behavior.Stop;
                    actcd = -1;
                }
                else if (this.chamber == Chamber.Exam)
                {
                    act = Behavior.Stop;
                    actcd = -1;
                }
                else if (this.chamber == Chamber.Holding || this.chamber == Chamber.Breeding)
                {
                    double choice = random.NextDouble();
                    if (choice < 0.2)
                        act = Behavior.Stop;
                    else
                        act = Behavior.Move;
                    choice = random.Next(4);
                    face = (Facing)((int)choice);
                    // Next decision in 60..119 ticks.
                    actcd = random.Next(60)+60;
                }
                else if (this.chamber == Chamber.Test)
                {
                    double choice = random.NextDouble();
                    // A stopped robot, or one whose target has died, restarts by heading north,
                    // turning sideways 10% of the time.
                    if (act == Behavior.Stop || (act == Behavior.Attack && tarenemy != null && tarenemy.health <= 0))
                    {
                        act = Behavior.Move;
                        face = Facing.North;
                        // Re-rolling here means the same roll drives both the turn chance and the
                        // hostility/greed checks below.
                        choice = random.NextDouble();
                        if (choice < 0.1)
                            this.Turn();
                    }
                    if (act == Behavior.Move)
                    {
                        this.tarenemy = null;
                        // With hostility 0.3, a roll below 0.3 tries to attack, provided the
                        // weapon is off cooldown and enemies exist; Target may still leave
                        // tarenemy null (all beyond 200), and Attack then drops back to Move.
                        if (choice < this.hostility && this.weapon != null &&
                            this.weapon.curcd <= 0 && enemies.Count > 0)
                        {
                            this.Target(enemies);
                            this.act = Behavior.Attack;
                        }
                        // With greed 0.25, rolls above 0.75 seek scrap, but only if no enemy was
                        // targeted.
                        if (choice > 1 - this.greed && this.tarenemy == null)
                        {
                            this.act = Behavior.Seek;
                        }
                    }
                    if (this.act == Behavior.Seek)
                    {
                        this.Seek(scraps);
                    }
                    // Test-chamber decisions repeat every 10 ticks.
                    if( actcd <= 0)
                        actcd = 10;
                }
            }
            // Holds this tick's displacement so the enemy-collision check can back off along it;
            // it stays zero when stopped or attacking.
            Vector2 step = new Vector2(0, 0);
            if (act == Behavior.Stop)
            {
            }
            else if (act == Behavior.Move)
            {
                step = this.Move();
            }
            else if (act == Behavior.Seek)
            {
                step = this.Move();
                // Seeking ends when no scrap was found or the robot is within 28 units of it.
                if (this.tarscrap == null ||
                    Vector2.Distance(this.loc, this.tarscrap.loc) < 28)
                {
                    Console.WriteLine("Back to moving");
                    this.face = Facing.North;
                    this.act = Behavior.Move;
                    this.tarscrap = null;
                }
            }
            else if (act == Behavior.Attack)
            {
                this.Attack();
            }
            if (this.chamber != Chamber.None)
            {
                foreach (Robot bot in buddies)
                {
                    // Robots closer than 32 units overlap; this one is pushed out to 33 units from
                    // the other along the line between their centres.
                    if (Vector2.Distance(this.loc, bot.loc) < 32)
                    {
                        Console.WriteLine("Collided with buddy, turning...");
                        Vector2 vlinebuddy = Vector2.Subtract(this.loc, bot.loc);
                        vlinebuddy.Normalize();
                        vlinebuddy = Vector2.Multiply(vlinebuddy, 33);
                        this.loc = Vector2.Add(bot.loc, vlinebuddy);
                        this.Turn();
                    }
                }
                Rectangle thisrect= this.rect;
                // Shrinking by one pixel keeps rectangles that merely touch edges from counting as
                // a hit.
                thisrect.Inflate(-1, -1);
                foreach (Enemy nme in enemies)
                {
                    if (thisrect.Intersects(nme.rect))
                    {
                        // Subtracting the step twice undoes this tick's move and backs off one
                        // more step.
                        this.loc = Vector2.Subtract(this.loc, step);
                        this.loc = Vector2.Subtract(this.loc, step);
                        this.Turn();
                    }
                }
                // The 16-unit margin is half the robot's size, so the whole 32x32 box stays inside
                // bounds.
                Vector2 ul = new Vector2(bounds.X+16, bounds.Y+16);
                Vector2 br = new Vector2(bounds.Right-16, bounds.Bottom-16);
                Vector2 newin = Vector2.Clamp(loc, ul, br);
                if (newin != loc)
                {
                    // Each Turn is a random ±1, so two turns reverse the facing half the time and
                    // restore it otherwise.
                    Turn();
                    Turn();
                    this.loc = newin;
                }
            }
            this.fixRect();
        }

        /// <summary>
        /// Recomputes rect's top-left from loc; the weapon follows the facing only while no enemy
        /// is targeted, otherwise Attack's aim angle is kept.
        /// </summary>
        public void fixRect()
        {
            this.rect.X = (int)this.loc.X - 16;
            this.rect.Y = (int)this.loc.Y - 16;
            if (this.weapon != null && this.tarenemy == null)
            {
                this.weapon.angle = ((int)face-2) * MathHelper.PiOver2;
            }
        }

        /// <summary>
        /// Advances loc by twice the speed gene along the facing axis and returns the displacement.
        /// </summary>
        public Vector2 Move()
        {
            Vector2 transvector = new Vector2(0, 0);
            float modspeed = speed * 2;
            if (this.face == Facing.South)
                transvector.Y = modspeed;
            else if (this.face == Facing.West)
                transvector.X = -modspeed;
            else if (this.face == Facing.North)
                transvector.Y = -modspeed;
            else if (this.face == Facing.East)
                transvector.X = modspeed;
            loc = Vector2.Add((this.loc),transvector);
            return transvector;
        }
        /// <summary>
        /// Rotates facing one step either way at random; South and East are the ends of the enum
        /// range, so stepping past either wraps to the other.
        /// </summary>
        public void Turn()
        {
            if (random.NextDouble() <= 0.5)
                this.face = this.face + 1;
            else
                this.face = this.face - 1;
            if (this.face == Facing.East+1)
            {
                this.face = Facing.South;
            }
            else if(this.face == Facing.South-1)
            {
                this.face = Facing.East;
            }
        }
        /// <summary>
        /// Picks the nearest enemy; a nearest enemy more than 200 units away leaves no target.
        /// </summary>
        public void Target(List<Enemy> enemies)
        {
            if (enemies.Count > 0)
            {
                tarenemy = enemies[0];
                float mindist = Vector2.Distance(loc, tarenemy.loc);
                if (enemies.Count > 1)
                {
                    foreach (Enemy nme in enemies)
                    {
                        if (Vector2.Distance(loc, nme.loc) < mindist)
                        {
                            tarenemy = nme;
                            mindist = Vector2.Distance(loc, tarenemy.loc);
                        }
                    }
                }
                if (mindist > 200)
                {
                    tarenemy = null;
                }
            }
            else
            {
                this.tarenemy = null;
            }
        }
        /// <summary>
        /// Fires when within weapon range and off cooldown, otherwise walks toward the target; with
        /// no target it returns to moving and decides again in 5 ticks.
        /// </summary>
        public void Attack()
        {
            Console.WriteLine("Attack {0}", tarenemy);
            if (tarenemy != null)
            {
                float distto = Vector2.Distance(loc, tarenemy.loc);
                if (distto <= weapon.range && weapon.curcd <= 0)
                {
                    Console.WriteLine("Firing at tower!");
                    Vector2 aim = Vector2.Subtract(tarenemy.loc, loc);
                    // Aim is measured from the robot to the target, in the angle convention of
                    // VectorToAngle.
                    weapon.angle = VectorToAngle(aim);            
                    fired = true;
                }
                else if (weapon.curcd <= 0)
                {
                    Console.WriteLine("moving toward tower");
                    Vector2 vlinetower = Vector2.Subtract(tarenemy.loc, loc);
                    // When the axis distances differ by 5 or less the current facing is kept,
                    // which avoids flipping between axes on a near-diagonal.
                    if (Math.Abs(Math.Abs(vlinetower.X) - Math.Abs(vlinetower.Y)) > 5)
                    {
                        if (Math.Abs(vlinetower.X) > Math.Abs(vlinetower.Y))
                        {
                            if (vlinetower.X < 0)
                                this.face = Facing.West;
                            else
                                this.face = Facing.East;
                        }
                        else
                        {
                            if (vlinetower.Y < 0)
                                this.face = Facing.North;
                            else
                                this.face = Facing.South;
                        }
                    }
                    Move();
                }
            }
            else
            {
                act = Behavior.Move;
                actcd = 5;
            }
        }

        /// <summary>
        /// Picks the nearest scrap whose Y is below 530 and faces along the axis with the larger
        /// gap; only facing changes here, and Tick does the moving.
        /// </summary>
        public void Seek(List<Scrap> scraps)
        {
            // Filtering copies the list, so the caller's scraps are untouched.
            scraps = scraps.Where(x => x.loc.Y < (500 + 30)).ToList();
            if (scraps.Count > 0)
            {
                tarscrap = scraps[0];
                float mindist = Vector2.Distance(loc, tarscrap.loc);
                if (scraps.Count > 1)
                {
                    foreach (Scrap scrap in scraps)
                    {
                        if (Vector2.Distance(loc, scrap.loc) < mindist)
                        {
                            this.tarscrap = scrap;
                            mindist = Vector2.Distance(loc, tarscrap.loc);
                        }
                    }
                }
                Console.WriteLine("Seeking scrap at {0}, distance {1}", tarscrap.loc,Vector2.Distance(loc,tarscrap.loc));
                Vector2 vlinescrap = Vector2.Subtract(tarscrap.loc, loc);
                // Same 5-unit dead zone as Attack, so near-diagonal targets keep the current
                // facing.
                if (Math.Abs(Math.Abs(vlinescrap.X) - Math.Abs(vlinescrap.Y)) > 5)
                {
                    if (Math.Abs(vlinescrap.X) > Math.Abs(vlinescrap.Y))
                    {
                        if (vlinescrap.X < 0)
                            this.face = Facing.West;
                        else
                            this.face = Facing.East;
                    }
                    else
                    {
                        if (vlinescrap.Y < 0)
                            this.face = Facing.North;
                        else
                            this.face = Facing.South;
                    }
                } 
            }
        }

        /// <summary>
        /// Letters come from each gene rounded to tenths: 0.34 gives 3.9, truncated to index 3. The
        /// number suffix is gene sum times 20 minus 1: a sum of 1.5 gives 29.
        /// </summary>
        public string GeneName()
        {
            string newname = "";
            for (int i = 0; i < 5; i++)
            {
                newname += nameletters[i][(int)(rna[i] * 10+0.5f)];
            }
            newname += ((int)(rna.Sum()*20) - 1);
            return newname;
        }

        public float VectorToAngle(Vector2 vector)
        {
            // Atan2(x, -y) gives 0 for straight up (negative Y) and PiOver2 for straight right,
            // increasing clockwise on screen.
            float angle = (float)Math.Atan2(vector.X, -vector.Y);
            return angle;
        }
    }


}
