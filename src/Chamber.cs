/*
 * Chamber kinds; None is zero and so the default for unset fields.
 */
namespace RoboRancher {
  public enum Chamber {
    None,
    Exam,
    Breeding,
    Holding,
    Test,
    Shred,
  }//enum
}
