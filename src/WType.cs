/*
 * Weapon kinds; Enemy's constructor uses PewPew, Beam and Explode.
 */
namespace RoboRancher {
  public enum WType {
    PewPew,
    Beam,
    Zap,
    Explode,
  }
}
