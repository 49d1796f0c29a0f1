/*
 * Enumerates four behavior values, with Stop first and so the default.
 */
namespace RoboRancher {
  public enum Behavior {
    Stop,
    Move,
    Seek,
    Attack,
  }//enum
}
