/*
 * Four compass facings, South first and so the default value.
 */
namespace RoboRancher {
  public enum Facing {
    South,
    West,
    North,
    East,
  }//enum
}
