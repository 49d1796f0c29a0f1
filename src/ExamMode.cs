/*
 * Enumerates exam modes; None is zero, so it is the default value.
 */
namespace RoboRancher {
  public enum ExamMode {
    None,
    Unknown,
    Mobot,
    Exambot,
    Compare,
  }//enum
}
