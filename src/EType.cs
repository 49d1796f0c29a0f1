/*
 * Enemy kinds, read by Enemy's constructor to choose weapon, cost and health.
 */
namespace RoboRancher {
  public enum EType {
    PewTow,
    BeamTow,
    Mine,
    Decoy,
  }//enum
}
