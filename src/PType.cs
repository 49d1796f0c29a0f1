/*
 * Projectile kinds; Projectile's constructor sets stats only for pew.
 */
namespace RoboRancher {
  public enum PType {
    pew,
    beam,
  }//enum
}
